// Stand-in for Rebex.TerminalEmulation.Scripting (Rebex Terminal, not served by any registry): sends text and keys
// to the shell the terminal control is bound to.
using System;

namespace Rebex.TerminalEmulation
{
    public enum FunctionKey
    {
        Return
    }

    public class Scripting
    {
        private readonly TerminalControl _terminal;

        internal Scripting(TerminalControl terminal)
        {
            _terminal = terminal;
        }

        public void Send(string text)
        {
            _terminal.SendToShell(text);
        }

        public void Send(FunctionKey key)
        {
            switch (key)
            {
                case FunctionKey.Return:
                    _terminal.SendToShell("\r");
                    break;
            }
        }

        /// <summary>A key with Control gives its control character (Ctrl+C is 0x03); Alt prefixes ESC.</summary>
        public void Send(ConsoleKey key, ConsoleModifiers modifiers)
        {
            char character;
            if (key >= ConsoleKey.A && key <= ConsoleKey.Z)
                character = (modifiers & ConsoleModifiers.Control) != 0
                    ? (char)(key - ConsoleKey.A + 1)
                    : (char)((modifiers & ConsoleModifiers.Shift) != 0 ? 'A' + (key - ConsoleKey.A) : 'a' + (key - ConsoleKey.A));
            else
                character = (char)key;

            _terminal.SendToShell(((modifiers & ConsoleModifiers.Alt) != 0 ? "\u001b" : string.Empty) + character);
        }
    }
}

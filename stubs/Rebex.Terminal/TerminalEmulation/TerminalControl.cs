// Stand-in for Rebex.TerminalEmulation.TerminalControl (Rebex Terminal, not served by any registry): a plain
// Windows Forms control, not a terminal emulator. Bind opens an SSH.NET shell on the logged-in Ssh session; the
// shell's output is shown as text (escape sequences dropped) in the palette's colours, typed characters and
// Scripting's sends go to the shell, and Disconnected is raised when the
// shell or its connection fails (SSH.NET 2023 tells nothing of a shell the server ends cleanly).
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Rebex.Net;
using Renci.SshNet;

namespace Rebex.TerminalEmulation
{
    public class TerminalControl : Control
    {
        private const int MaxLines = 1000;
        private static readonly Regex EscapeSequence = new Regex(@"\u001b(\[[0-9;?]*[ -/]*[@-~]|\][^\u0007\u001b]*(\u0007|\u001b\\)|[()][0-9A-Za-z]|[=>78DEHM])", RegexOptions.Compiled);

        private readonly StringBuilder _text = new StringBuilder();
        private readonly object _textLock = new object();
        private ShellStream _shell;
        private Decoder _decoder;

        public TerminalControl()
        {
            Palette = new TerminalPalette();
            Options = new TerminalOptions();
            Scripting = new Scripting(this);
            SetStyle(ControlStyles.Selectable | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }

        public event EventHandler Disconnected;

        /// <summary>
        /// Stored but never read by this stub, whereas Rebex's control uses it to handle the Alt
        /// key.
        /// </summary>
        public AltKeyMode AltKeyMode { get; set; }

        /// <summary>
        /// Stored but never read, since this stub draws no cursor, unlike Rebex's control.
        /// </summary>
        public CursorStyle CursorStyle { get; set; }

        public TerminalPalette Palette { get; set; }

        public TerminalOptions Options { get; }

        public Scripting Scripting { get; }

        public void Bind(Ssh ssh)
        {
            var characterSize = TextRenderer.MeasureText("W", Font);
            var columns = (uint)Math.Max(80, ClientSize.Width / Math.Max(1, characterSize.Width));
            var rows = (uint)Math.Max(24, ClientSize.Height / Math.Max(1, characterSize.Height));

            _decoder = (Options.Encoding ?? Encoding.UTF8).GetDecoder();
            _shell = ssh.Client.CreateShellStream("xterm", columns, rows, (uint)ClientSize.Width, (uint)ClientSize.Height, 65536);
            _shell.DataReceived += (sender, e) => Append(e.Data);
            _shell.ErrorOccurred += (sender, e) => Disconnected?.Invoke(this, EventArgs.Empty);
            ssh.Client.ErrorOccurred += (sender, e) => Disconnected?.Invoke(this, EventArgs.Empty);
        }

        internal void SendToShell(string text)
        {
            if (_shell == null)
                throw new InvalidOperationException("The terminal is not bound to a session");

            var bytes = (Options.Encoding ?? Encoding.UTF8).GetBytes(text);
            _shell.Write(bytes, 0, bytes.Length);
            _shell.Flush();
        }

        private void Append(byte[] data)
        {
            var chars = new char[_decoder.GetCharCount(data, 0, data.Length)];
            _decoder.GetChars(data, 0, data.Length, chars, 0);
            var text = EscapeSequence.Replace(new string(chars), string.Empty).Replace("\r", string.Empty);

            lock (_textLock)
            {
                foreach (var character in text)
                {
                    if (character == '\b')
                    {
                        if (_text.Length > 0 && _text[_text.Length - 1] != '\n')
                            _text.Length--;
                    }
                    else if (character == '\n' || !char.IsControl(character))
                    {
                        _text.Append(character);
                    }
                }

                var lines = _text.ToString().Split('\n');
                if (lines.Length > MaxLines)
                {
                    _text.Clear();
                    _text.Append(string.Join("\n", lines, lines.Length - MaxLines, MaxLines));
                }
            }

            if (IsHandleCreated)
                BeginInvoke(new Action(Invalidate));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var background = Palette.GetColor(Options.GetColorIndex(SchemeColorName.Background));
            var foreground = Palette.GetColor(Options.GetColorIndex(SchemeColorName.Foreground));
            e.Graphics.Clear(background);

            string[] lines;
            lock (_textLock)
                lines = _text.ToString().Split('\n');

            // The last lines that fit are drawn, the newest at the bottom.
            var lineHeight = Math.Max(1, Font.Height);
            var visible = Math.Min(lines.Length, Math.Max(1, ClientSize.Height / lineHeight));
            for (var i = 0; i < visible; i++)
            {
                var line = lines[lines.Length - visible + i];
                TextRenderer.DrawText(e.Graphics, line, Font, new Point(0, i * lineHeight), foreground, background, TextFormatFlags.NoPrefix);
            }
        }

        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        /// <summary>
        /// Only keys that give a character reach the shell, so arrow and function keys send nothing
        /// in this stub, whereas Rebex's emulator sends their escape sequences.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (_shell != null)
            {
                SendToShell(e.KeyChar.ToString());
                e.Handled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _shell?.Dispose();
                _shell = null;
            }

            base.Dispose(disposing);
        }
    }
}

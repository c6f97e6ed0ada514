// Stand-in for Rebex.TerminalEmulation's settings (Rebex Terminal, not served by any registry): the colour
// palette, which palette entries the background, text, bold and underline use, and the text encoding.
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace Rebex.TerminalEmulation
{
    public enum AltKeyMode
    {
        NAvigationModifiers
    }

    public enum CursorStyle
    {
        Block
    }

    public enum ColorScheme
    {
        Default,
        Custom
    }

    public enum SchemeColorName
    {
        Background,
        Foreground,
        Bold,
        Underline
    }

    public class TerminalPalette
    {
        // The 16 standard terminal colours.
        private readonly Color[] _colors =
        {
            Color.Black, Color.Maroon, Color.Green, Color.Olive, Color.Navy, Color.Purple, Color.Teal, Color.Silver,
            Color.Gray, Color.Red, Color.Lime, Color.Yellow, Color.Blue, Color.Fuchsia, Color.Aqua, Color.White
        };

        public void SetColor(int index, Color color)
        {
            _colors[index] = color;
        }

        internal Color GetColor(int index)
        {
            return _colors[index];
        }
    }

    public class TerminalOptions
    {
        /// <summary>
        /// The Bold and Underline indexes are kept but never read when painting in this stub,
        /// whereas Rebex paints bold and underlined text with these entries.
        /// </summary>
        private readonly Dictionary<SchemeColorName, int> _colorIndexes = new Dictionary<SchemeColorName, int>
        {
            { SchemeColorName.Background, 0 },
            { SchemeColorName.Foreground, 7 },
            { SchemeColorName.Bold, 15 },
            { SchemeColorName.Underline, 7 }
        };

        public ColorScheme ColorScheme { get; set; }

        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public void SetColorIndex(SchemeColorName name, int paletteIndex)
        {
            _colorIndexes[name] = paletteIndex;
        }

        internal int GetColorIndex(SchemeColorName name)
        {
            return ColorScheme == ColorScheme.Custom ? _colorIndexes[name] : (name == SchemeColorName.Background ? 0 : 7);
        }
    }
}

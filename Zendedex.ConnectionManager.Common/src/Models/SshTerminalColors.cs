/*
 * Defines terminal colour sets for SSH sessions: a table of preset names, one shared instance per
 * named preset, and value equality over the name and four colour strings. Presets refer to names
 * by index into the name table, and DefaultPreset finds its entry by matching a name, so the two
 * tables must stay aligned.
 */
using System;
using System.Linq;

namespace Zendedex.ConnectionManager.Common.Models
{
    public sealed class SshTerminalColors : IEquatable<SshTerminalColors>
    {
        /// <summary>
        /// Index 0, "Default", has no entry in Presets, whose entries use indexes 1 to 14.
        /// Inserting or reordering names here shifts which name each preset gets.
        /// </summary>
        public static string[] PresetNames =
        {
            "Default", "PuTTY", "Xterm", "Linux", "Solarized", "White on Black", "Gruvbox", "Dracula",
            "Tomorrow Night", "Tundra", "Nord", "One Dark", "Ubuntu", "Twilight", "Preset 14"
        };

        /// <summary>
        /// Custom SSH terminal preset
        /// </summary>
        public const string CustomPresetName = "Custom";
        /// <summary>
        /// Default SSH teminal preset
        /// </summary>
        public const string DefaultPresetName = "Default";

        /// <summary>
        /// Returns the shared Presets element whose name equals PresetNames[3], which is "Linux"
        /// rather than DefaultPresetName. Callers get the array's own instance, so changing its
        /// properties changes the preset for everyone. If PresetNames[3] is reassigned after type
        /// initialization, no entry matches and First throws InvalidOperationException.
        /// </summary>
        public static SshTerminalColors DefaultPreset
        {
            get
            {
                return Presets.Where(preset => preset.PresetColors == PresetNames[3]).First();
            }
        }

        /// <summary>
        /// Static initializers run in textual order, so PresetNames is already filled when this
        /// array reads from it. Moving this field above PresetNames would make those reads hit a
        /// null array during type initialization.
        /// </summary>
        public static SshTerminalColors[] Presets =
        {
            new SshTerminalColors
            {
                // Entries start at index 1 and follow name order. The colour strings are kept
                // exactly as written, and nothing in this class parses or checks them.
                PresetColors = PresetNames[1],
                BackgroundColor = "3DFF8DFDFF",
                BoldColor = "0DFF0023",
                ForegroundColor = "F2FF0003",
                UnderlinedColor = "FF5EE8FF"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[2],
                BackgroundColor = "0F0E0EFF",
                BoldColor = "0DFF0023",
                ForegroundColor = "0DFF0023",
                UnderlinedColor = "0DFF0023"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[3],
                BackgroundColor = "0DFF0023",
                BoldColor = "0F0E0EFF",
                ForegroundColor = "F2FFF3FF",
                UnderlinedColor = "0000FFFF"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[4],
                BackgroundColor = "0500B229",
                BoldColor = "0F1984FF",
                ForegroundColor = "8EFF3A00",
                UnderlinedColor = "FF09B6FF"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[5],
                BackgroundColor = "F984FFFF",
                BoldColor = "007EF2FF",
                ForegroundColor = "00A2F2FF",
                UnderlinedColor = "00A2F2FF"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[6],
                BackgroundColor = "0DFF0023",
                BoldColor = "00B2F5FF",
                ForegroundColor = "7EFFF6FF",
                UnderlinedColor = "00B2F5FF"
            },


            new SshTerminalColors
            {
                PresetColors = PresetNames[7],
                BackgroundColor = "30EE007E",
                BoldColor = "0DFF0023",
                ForegroundColor = "0DFF0023",
                UnderlinedColor = "0DFF0023"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[8],
                BackgroundColor = "0AFF7300",
                BoldColor = "0F0E0EFF",
                ForegroundColor = "EDFFB500",
                UnderlinedColor = "EDFFB500"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[9],
                BackgroundColor = "0F2C2C2C",
                BoldColor = "0F0E0EFF",
                ForegroundColor = "0F0E0EFF",
                UnderlinedColor = "0F0E0EFF"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[10],
                BackgroundColor = "0F505050",
                BoldColor = "0F0E0EFF",
                ForegroundColor = "FAFFF3FF",
                UnderlinedColor = "0F0E0EFF"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[11],
                BackgroundColor = "0DFF2A2A",
                BoldColor = "0DAFEEEE",
                ForegroundColor = "F2FF0003",
                UnderlinedColor = "0DAFEEEE"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[12],
                BackgroundColor = "0BFFF1B3",
                BoldColor = "0F0E0EFF",
                ForegroundColor = "00A2F2FF",
                UnderlinedColor = "00A2F2FF"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[13],
                BackgroundColor = "04FD5030",
                BoldColor = "0F0E0EFF",
                ForegroundColor = "0DFF0023",
                UnderlinedColor = "0DFF0023"
            },

            new SshTerminalColors
            {
                PresetColors = PresetNames[14],
                BackgroundColor = "0061E061",
                BoldColor = "0DFF0023",
                ForegroundColor = "0DFF0023",
                UnderlinedColor = "0DFF0023"
            }
        };

        /// <summary>
        /// Holds a preset name, such as an entry of PresetNames, not colour data; DefaultPreset
        /// matches on this value.
        /// </summary>
        public string PresetColors { get; set; }
        /// <summary>
        /// Like the other three colours, a plain string that is only stored and compared here.
        /// </summary>
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
        public string BoldColor { get; set; }
        public string UnderlinedColor { get; set; }

        /// <summary>
        /// Whether the object equals some other
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SshTerminalColors other)
        {
            // Ordinal string comparison of all five properties, so a preset and a copy with one
            // changed colour are unequal. A null argument throws NullReferenceException, which the
            // static overload avoids.
            return PresetColors == other.PresetColors
                   && BackgroundColor == other.BackgroundColor
                   && ForegroundColor == other.ForegroundColor
                   && BoldColor == other.BoldColor
                   && UnderlinedColor == other.UnderlinedColor;
        }

        /// <summary>
        /// Whether the object equals some other
        /// </summary>
        /// <param name="one"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool Equals(SshTerminalColors one, SshTerminalColors other)
        {
            // Two nulls compare equal, and exactly one null compares unequal.
            if (one == null)
            {
                return other == null;
            }

            // Reached only with a non-null one, so the instance method runs only when both sides
            // exist.
            return other != null && one.Equals(other);
        }
    }
}

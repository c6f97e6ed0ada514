// Stand-in for Windows' regedit.exe (the Registry Editor), built as regedit.exe. It does what the setup
// helper (001, through 003 RegUtils) calls: "/e file branch" exports a registry branch to a .reg file and
// "/S file" imports a .reg file silently, both on Microsoft.Win32.Registry (Mono's registry emulation here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace Regedit
{
    /// <summary>
    /// Exports a registry branch to a .reg file or imports one, on the command line of regedit.exe,
    /// using Microsoft.Win32.Registry. Export writes the header and then recurses through the
    /// subkeys with WriteKey. Import first joins continued hex lines. It then walks the lines,
    /// keeping one open key at a time, and SetValue fills that key. /e here needs both a file and a
    /// branch, while regedit without a branch exports the whole registry. Only the silent /S import
    /// exists here, while regedit without /S asks before it imports.
    /// </summary>
    internal static class Program
    {
        private const string Header = "Windows Registry Editor Version 5.00";

        private static int Main(string[] args)
        {
            try
            {
                if (args.Length >= 3 && args[0].Equals("/e", StringComparison.OrdinalIgnoreCase))
                    return Export(args[1], args[2]);
                if (args.Length >= 2 && args[0].Equals("/s", StringComparison.OrdinalIgnoreCase))
                    return Import(args[1]);
                Console.Error.WriteLine("usage: regedit /e file branch | regedit /S file");
                return 1;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("regedit: " + e.Message);
                return 1;
            }
        }

        private static int Export(string file, string branch)
        {
            branch = branch.TrimEnd('\\');
            using (var key = Open(branch, false))
            {
                if (key == null)
                {
                    Console.Error.WriteLine("regedit: cannot export " + branch + ": the key does not exist");
                    return 1;
                }
                var text = new StringBuilder(Header + "\r\n\r\n");
                WriteKey(text, key, branch);
                // regedit writes version 5 files as UTF-16 LE with a byte order mark.
                File.WriteAllText(file, text.ToString(), Encoding.Unicode);
                return 0;
            }
        }

        private static void WriteKey(StringBuilder text, RegistryKey key, string name)
        {
            text.Append('[').Append(name).Append("]\r\n");
            foreach (var valueName in key.GetValueNames())
            {
                text.Append(valueName.Length == 0 ? "@" : Quote(valueName)).Append('=');
                var value = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                switch (key.GetValueKind(valueName))
                {
                    case RegistryValueKind.String:
                        text.Append(Quote(value?.ToString() ?? string.Empty));
                        break;
                    case RegistryValueKind.DWord:
                        text.Append("dword:").Append(unchecked((uint)Convert.ToInt32(value)).ToString("x8"));
                        break;
                    case RegistryValueKind.ExpandString:
                        text.Append("hex(2):").Append(Hex(Encoding.Unicode.GetBytes(value + "\0")));
                        break;
                    case RegistryValueKind.MultiString:
                        var joined = string.Concat(((string[])value).Select(s => s + "\0")) + "\0";
                        text.Append("hex(7):").Append(Hex(Encoding.Unicode.GetBytes(joined)));
                        break;
                    case RegistryValueKind.QWord:
                        text.Append("hex(b):").Append(Hex(BitConverter.GetBytes(Convert.ToInt64(value))));
                        break;
                    default:
                        // Hex data is always written on a single line here, while regedit wraps
                        // long hex values over lines that end in a backslash. Import still joins
                        // such continued lines.
                        text.Append("hex:").Append(Hex(value as byte[] ?? new byte[0]));
                        break;
                }
                text.Append("\r\n");
            }
            text.Append("\r\n");
            foreach (var subName in key.GetSubKeyNames())
                using (var sub = key.OpenSubKey(subName))
                    if (sub != null)
                        WriteKey(text, sub, name + "\\" + subName);
        }

        private static int Import(string file)
        {
            if (!File.Exists(file))
            {
                Console.Error.WriteLine("regedit: cannot import " + file + ": the file does not exist");
                return 1;
            }
            RegistryKey current = null;
            try
            {
                // Hex data may run over several lines, each but the last ending in a backslash.
                var lines = new List<string>();
                foreach (var raw in File.ReadAllLines(file))
                {
                    var line = raw.Trim();
                    if (lines.Count > 0 && lines[lines.Count - 1].EndsWith("\\") && lines[lines.Count - 1].Contains("=hex"))
                        lines[lines.Count - 1] = lines[lines.Count - 1].TrimEnd('\\') + line;
                    else
                        lines.Add(line);
                }
                foreach (var line in lines)
                {
                    if (line.Length == 0 || line.StartsWith(";") || line == Header || line == "REGEDIT4")
                        continue;
                    if (line.StartsWith("[-") && line.EndsWith("]"))
                    {
                        current?.Close();
                        current = null;
                        var name = line.Substring(2, line.Length - 3);
                        // A deletion line without a backslash names a hive alone, and here it
                        // deletes nothing.
                        var split = name.IndexOf('\\');
                        if (split > 0)
                            Root(name.Substring(0, split)).DeleteSubKeyTree(name.Substring(split + 1), false);
                    }
                    else if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        current?.Close();
                        current = Open(line.Substring(1, line.Length - 2), true);
                    }
                    else if (current != null)
                    {
                        SetValue(current, line);
                    }
                }
                return 0;
            }
            finally
            {
                current?.Close();
            }
        }

        private static void SetValue(RegistryKey key, string line)
        {
            string name;
            int at;
            if (line.StartsWith("@="))
            {
                name = string.Empty;
                at = 2;
            }
            else
            {
                name = Unquote(line, 0, out at);
                at++; // past the '='
            }
            var data = line.Substring(at);
            if (data == "-")
                key.DeleteValue(name, false);
            else if (data.StartsWith("\""))
                key.SetValue(name, Unquote(data, 0, out _), RegistryValueKind.String);
            else if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
                key.SetValue(name, unchecked((int)uint.Parse(data.Substring(6), NumberStyles.HexNumber)), RegistryValueKind.DWord);
            else if (data.StartsWith("hex", StringComparison.OrdinalIgnoreCase))
            {
                var colon = data.IndexOf(':');
                var kind = data[3] == '(' ? int.Parse(data.Substring(4, colon - 5), NumberStyles.HexNumber) : 3;
                var bytes = data.Substring(colon + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(b => byte.Parse(b.Trim(), NumberStyles.HexNumber)).ToArray();
                switch (kind)
                {
                    case 2:
                        key.SetValue(name, Encoding.Unicode.GetString(bytes).TrimEnd('\0'), RegistryValueKind.ExpandString);
                        break;
                    case 7:
                        key.SetValue(name, Encoding.Unicode.GetString(bytes).TrimEnd('\0').Split('\0'), RegistryValueKind.MultiString);
                        break;
                    case 4:
                        key.SetValue(name, BitConverter.ToInt32(bytes, 0), RegistryValueKind.DWord);
                        break;
                    case 0xb:
                        key.SetValue(name, BitConverter.ToInt64(bytes, 0), RegistryValueKind.QWord);
                        break;
                    default:
                        key.SetValue(name, bytes, RegistryValueKind.Binary);
                        break;
                }
            }
        }

        private static RegistryKey Open(string path, bool create)
        {
            var split = path.IndexOf('\\');
            var root = Root(split < 0 ? path : path.Substring(0, split));
            if (split < 0)
                return root;
            var sub = path.Substring(split + 1);
            return create ? root.CreateSubKey(sub) : root.OpenSubKey(sub);
        }

        private static RegistryKey Root(string hive)
        {
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": return Registry.LocalMachine;
                case "HKEY_CURRENT_USER": case "HKCU": return Registry.CurrentUser;
                case "HKEY_CLASSES_ROOT": case "HKCR": return Registry.ClassesRoot;
                case "HKEY_USERS": case "HKU": return Registry.Users;
                case "HKEY_CURRENT_CONFIG": case "HKCC": return Registry.CurrentConfig;
                default: throw new ArgumentException("unknown root key " + hive);
            }
        }

        private static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        /// <summary>Reads a quoted .reg string starting at <paramref name="start"/>; <paramref name="end"/> is the index after the closing quote.</summary>
        private static string Unquote(string s, int start, out int end)
        {
            var result = new StringBuilder();
            var i = start + 1;
            for (; i < s.Length && s[i] != '"'; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                    i++;
                result.Append(s[i]);
            }
            end = i + 1;
            return result.ToString();
        }

        private static string Hex(byte[] bytes) => string.Join(",", bytes.Select(b => b.ToString("x2")));
    }
}

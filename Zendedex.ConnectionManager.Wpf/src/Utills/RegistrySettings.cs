using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// Settings an administrator sets machine-wide in the registry.
    /// </summary>
    public static class RegistrySettings
    {
        private const string SettingsKeyPath = @"SOFTWARE\Zendedex\Connection Manager";
        private const string AllowedDomainsValueName = "AllowedDomains";

        /// <summary>
        /// The hosts the program may connect to, from HKLM\SOFTWARE\Zendedex\Connection Manager,
        /// value AllowedDomains (a multi-string, or one string separated by ';' or ','). Null when
        /// the value is not set, which allows every host.
        /// </summary>
        public static List<string> GetAllowedDomains()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(SettingsKeyPath))
            {
                var value = key?.GetValue(AllowedDomainsValueName);
                IEnumerable<string> domains;
                switch (value)
                {
                    case string[] multiString:
                        domains = multiString;
                        break;
                    case string text:
                        domains = text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        break;
                    default:
                        return null;
                }

                return domains.Select(d => d.Trim()).Where(d => d.Length > 0).ToList();
            }
        }
    }
}

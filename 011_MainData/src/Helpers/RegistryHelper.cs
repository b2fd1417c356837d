using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace MainData.Helpers
{
    /// <summary>Reads and writes registry values as text.</summary>
    public static class RegistryHelper
    {
        public const string NoEntry = "No Entry";

        /// <summary>The value as text (a DWORD as decimal digits), or "No Entry" when the key or value is missing or unreadable.</summary>
        public static string ReadRegistry(RegistryKey root, string subKeyPath, string valueName)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(subKeyPath))
                {
                    object value = key?.GetValue(valueName);
                    return value == null ? NoEntry : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                return NoEntry;
            }
        }

        /// <summary>Stores text as a value of the given kind, creating the key; false when it fails.</summary>
        public static bool WriteRegistry(RegistryKey root, string subKeyPath, string valueName, string value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = root.CreateSubKey(subKeyPath))
                {
                    object data = value;
                    if (kind == RegistryValueKind.DWord)
                    {
                        data = int.Parse(value, CultureInfo.InvariantCulture);
                    }
                    else if (kind == RegistryValueKind.QWord)
                    {
                        data = long.Parse(value, CultureInfo.InvariantCulture);
                    }
                    key.SetValue(valueName, data, kind);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Names of the key's subkeys; none when the key is missing.</summary>
        public static IEnumerable<string> GetSubKeys(RegistryKey root, string path)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(path))
                {
                    return key?.GetSubKeyNames() ?? new string[0];
                }
            }
            catch (Exception)
            {
                return new string[0];
            }
        }
    }
}

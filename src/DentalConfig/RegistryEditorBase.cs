/*
 * Wraps one registry key path under the current-user or local-machine hive. Readers open the key
 * read-only on every call and fall back to null, a default or an empty array when the key is
 * missing. Writers go through SetValue, which creates the key if needed.
 */
using Microsoft.Win32;

namespace DentalConfig
{
    /// <summary>
    /// Reads and writes the values of one registry key, under HKEY_CURRENT_USER or, with localMachine, HKEY_LOCAL_MACHINE.
    /// Each call opens and closes the key; a missing key or value gives null, the default or an empty list.
    /// </summary>
    public class RegistryEditorBase
    {
        private readonly string _subKeyPath;
        private readonly RegistryKey _hive;

        public RegistryEditorBase(string subKeyPath)
            : this(subKeyPath, false)
        {
        }

        public RegistryEditorBase(string subKeyPath, bool localMachine)
        {
            // Trailing backslashes are stripped, so Software\App\ and Software\App name the same
            // key.
            _subKeyPath = subKeyPath.TrimEnd('\\');
            _hive = localMachine ? Registry.LocalMachine : Registry.CurrentUser;
        }

        public object GetObject(string name)
        {
            using (RegistryKey key = _hive.OpenSubKey(_subKeyPath))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        public string GetString(string name, string defaultValue)
        {
            object value = GetObject(name);
            // Values that are not strings come back through ToString, so a DWORD of 5 reads as
            // "5".
            return value == null ? defaultValue : value.ToString();
        }

        public int? GetInt32(string name)
        {
            object value = GetObject(name);
            // Only DWORD values box as int; a QWORD or a string value gives null rather than being
            // converted.
            return value is int ? (int)value : (int?)null;
        }

        public uint? GetUInt32(string name)
        {
            object value = GetObject(name);
            // Reinterprets the DWORD bits as unsigned, so a stored -1 reads as 4294967295.
            return value is int ? unchecked((uint)(int)value) : (uint?)null;
        }

        public void SetInt32(string name, int value)
        {
            SetValue(name, value, RegistryValueKind.DWord);
        }

        public void SetUInt32(string name, uint value)
        {
            // The reverse cast keeps the bits, so 4294967295 is written as the DWORD -1, and
            // GetUInt32 reads it back unchanged.
            SetValue(name, unchecked((int)value), RegistryValueKind.DWord);
        }

        public void SetString(string name, string value)
        {
            SetValue(name, value, RegistryValueKind.String);
        }

        private void SetValue(string name, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = _hive.CreateSubKey(_subKeyPath))
            {
                key.SetValue(name, value, kind);
            }
        }

        public string[] GetValueNames()
        {
            using (RegistryKey key = _hive.OpenSubKey(_subKeyPath))
            {
                return key == null ? new string[0] : key.GetValueNames();
            }
        }

        /// <summary>
        /// Deletes all values of the key and keeps the key.
        /// </summary>
        public void ClearKey(string subKeyPath)
        {
            // Uses its own path, relative to the same hive, not the constructor's path; the key is
            // opened writable and its subkeys are left untouched.
            using (RegistryKey key = _hive.OpenSubKey(subKeyPath.TrimEnd('\\'), true))
            {
                if (key == null)
                {
                    return;
                }
                foreach (string name in key.GetValueNames())
                {
                    key.DeleteValue(name);
                }
            }
        }
    }
}

/*
 * Reads the Windows registry by a full text path: Parse splits off the hive name, maps it to a
 * root key and opens the rest read-only, and the resulting wrapper lists child keys and named
 * values. Missing keys give null from Parse and are left out by GetChilds.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace SharpLib
{
    /// <summary>
    /// Раздел реестра Windows по полному пути ("HKEY_LOCAL_MACHINE\SOFTWARE\...").
    /// </summary>
    public class RegKey
    {
        private RegistryKey _key;

        private RegKey(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// null - раздела нет.
        /// </summary>
        public static RegKey Parse(string path)
        {
            // Only the first backslash splits: HKEY_CURRENT_USER\Software\X gives hive
            // HKEY_CURRENT_USER and subPath Software\X, and a path with no backslash gets an empty
            // subPath.
            int pos = path.IndexOf('\\');
            string hive = (pos < 0) ? path : path.Substring(0, pos);
            string subPath = (pos < 0) ? "" : path.Substring(pos + 1);

            RegistryKey root;
            // Hive names must match exactly, case included; short forms or other hives return
            // null.
            switch (hive)
            {
                case "HKEY_LOCAL_MACHINE": root = Registry.LocalMachine; break;
                case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
                case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
                case "HKEY_USERS": root = Registry.Users; break;
                default: return null;
            }

            RegistryKey key = root.OpenSubKey(subPath);
            return (key == null) ? null : new RegKey(key);
        }

        public List<RegKey> GetChilds()
        {
            List<RegKey> list = new List<RegKey>();
            // A child that cannot be opened, for example one removed after the names were read, is
            // left out rather than added as null.
            foreach (string name in _key.GetSubKeyNames())
            {
                RegistryKey child = _key.OpenSubKey(name);
                if (child != null) list.Add(new RegKey(child));
            }
            return list;
        }

        public List<RegValue> GetValues()
        {
            List<RegValue> list = new List<RegValue>();
            foreach (string name in _key.GetValueNames())
            {
                list.Add(new RegValue(name, _key.GetValue(name)));
            }
            return list;
        }
    }

    /// <summary>
    /// Значение раздела реестра.
    /// </summary>
    public class RegValue
    {
        private string _name;
        private object _data;

        public string Name
        {
            get { return _name; }
        }

        public object Data
        {
            get { return _data; }
        }

        public RegValue(string name, object data)
        {
            _name = name;
            _data = data;
        }
    }
}

/*
 * Gives callers one settings store whose backing storage is picked at construction through
 * ManagerFactory, and forwards entry reads and writes to that manager while holding a per-instance
 * lock. Typed values are turned into text before storage: bool as "1"/"0" and numbers through
 * ToString, while dates go in the entry's date field. The GetValue overloads parse them back and
 * fall back to the caller's default when the entry is missing or unparsable. Set<T> and Get<T>
 * dispatch on T, and any other serializable type is written with XmlSerializer to its own .xml
 * file in the local app-data folder, outside the manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;
using AbCommons.Tools.Application;
using AbSettingsKeeper.Managers;
using AbSettingsKeeper.Managers.Impl;
using AbSettingsKeeper.Interfaces;

namespace AbSettingsKeeper
{
    public class SettingsKeeper : IKeyValueStore<SettingEntry>
    {
        /// <summary>
        /// RegistryManager builds its registry path from this.
        /// </summary>
        public const string COMPANY_NAME = "Obrotia";

        public string AppName
        {
            get { return _appName; }
        }

        readonly IManager _manager = null;

        string _appName = "Obrotia";
        /// <summary>
        /// Serialises calls into this instance's manager only; separate SettingsKeeper instances or
        /// processes are not coordinated by it.
        /// </summary>
        readonly object _syncLock = new object();

        /// <summary>
        /// Init's result is ignored. With MANAGER_TYPE_INI this overload throws, because IniManager
        /// only supports the directory-based Init.
        /// </summary>
        public SettingsKeeper(ManagerType type, string appName, bool useLocalAppdata = true)
        {
            lock (_syncLock)
            {
                this._manager = ManagerFactory.CreateManager(type, appName);

                this._appName = appName;
                this._manager.Init(this._appName, this, useLocalAppdata);
            }
        }

        /// <summary>
        /// With MANAGER_TYPE_INI this overload throws as well, and with MANAGER_TYPE_REGISTRY so
        /// does the RegistryManager.
        /// </summary>
        public SettingsKeeper(ManagerType type, string fileName, string appName, bool useLocalAppdata = true)
        {
            lock (_syncLock)
            {
                this._manager = ManagerFactory.CreateManager(type, appName);

                this._appName = appName;
                this._manager.Init(this._appName, fileName, this, useLocalAppdata);
            }
        }

        /// <summary>
        /// Always uses IniManager, with the settings file placed in directoryPath. A failed load is
        /// not reported.
        /// </summary>
        public SettingsKeeper(String appName, String directoryPath)
        {
            lock (_syncLock)
            {
                this._manager = ManagerFactory.CreateManager(ManagerType.MANAGER_TYPE_INI, appName);

                this._appName = appName;
                this._manager.Init(this._appName, directoryPath);
            }
        }

        /// <summary>
        /// With MANAGER_TYPE_REGISTRY this overload throws.
        /// </summary>
        public SettingsKeeper(ManagerType type, string appName, String directoryPath)
        {
            lock (_syncLock)
            {
                this._manager = ManagerFactory.CreateManager(type, appName);

                this._appName = appName;
                this._manager.Init(this._appName, directoryPath);
            }
        }

        public string GetSettingLocation(bool pathOnly)
        {
            lock (_syncLock)
            {
                return this._manager.GetSettingsFileLocation(pathOnly);
            }
        }

        #region Interface IKeyValueStore

        public bool SetEntry(string key, string value)
        {
            return SetEntry(key, null, value);
        }

        /// <summary>
        /// Checks run in order, and string is matched before the serializable fallback. Enums are
        /// stored as their int value. A float goes through the double overload, so 0.1f widens and
        /// is stored as "0.10000000149011612".
        /// </summary>
        public bool Set<T>(string key, T value)
        {
            // Will treat string as serializable so is the first check
            if (typeof(T) == typeof(string))
            {
                return SetEntry(key, (value as String));
            }
            if (typeof(T) == typeof(bool))
            {
                return SetEntry(key, (value as bool?).Value);
            }
            if (typeof(T).IsEnum || typeof(T) == typeof(int))
            {
                return SetEntry(key, (int)(object)value);
            }
            if (typeof(T) == typeof(long))
            {
                return SetEntry(key, (value as long?).Value.ToString());
            }
            if (typeof(T) == typeof(float))
            {
                return SetEntry(key, (value as float?).Value);
            }
            if (typeof(T) == typeof(double))
            {
                return SetEntry(key, (value as double?).Value);
            }
            if (typeof(T) == typeof(DateTime))
            {
                return SetEntry(key, (value as DateTime?).Value);
            }
            // The file is named after the key, or after the type name when the key is null, with
            // ".xml" added unless already present. For example, key "Layout" gives "Layout.xml".
            // Any exception yields false. A type that is not serializable reaches the
            // ApplicationException below.
            if (typeof(T).IsSerializable)
            {
                try
                {
                    var directory = ApplicationTools.GetLocalAppDataPath(this.AppName);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    var path = Path.Combine(ApplicationTools.GetLocalAppDataPath(this.AppName), (key ?? typeof(T).Name));
                    if (!path.EndsWith(".xml"))
                    {
                        path += ".xml";
                    }

                    var myXmlSerializerObj = new XmlSerializer(typeof(T));

                    lock (_syncLock)
                    {
                        // Deleting first means a shorter new document cannot leave old bytes
                        // behind, since OpenOrCreate does not truncate.
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }

                        using (var myWriter = new FileStream(path, FileMode.OpenOrCreate))
                        {
                            myXmlSerializerObj.Serialize(myWriter, value);
                        }
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }

            }
            throw new ApplicationException("Unsupported Type " + typeof(T) + " for SettingsKeeper, use something ISerializable or string, bool, int, float, double, DateTime");
        }

        /// <summary>
        /// Returns defaultValue at once only when no entry exists and T is not serializable. For
        /// the types handled below, the GetValue overloads supply the default themselves when the
        /// entry is missing.
        /// </summary>
        public T Get<T>(string key, T defaultValue)
        {
            if (GetEntry(key) == null && !typeof(T).IsSerializable)
            {
                return defaultValue;
            }
            // Will treat string as serializable so is the first check
            if (typeof(T) == typeof(string))
            {
                var res = this.GetValue(key, (string)Convert.ChangeType(defaultValue, typeof(string)));
                return (T)Convert.ChangeType(res, typeof(T));
            }
            if (typeof(T) == typeof(bool))
            {
                var res = this.GetValue(key, (bool)Convert.ChangeType(defaultValue, typeof(bool)));
                return (T)Convert.ChangeType(res, typeof(T));
            }
            if (typeof(T).IsEnum || typeof(T) == typeof(int))
            {
                // An enum default is converted to its int value, and the stored int is unboxed
                // back to T. For example, a stored "2" yields the member whose value is 2.
                var res = this.GetValue(key, (int)Convert.ChangeType(defaultValue, typeof(int)));
                return (T)(object)res;
            }
            if (typeof(T) == typeof(long))
            {
                var res = this.GetValue(key, (long)Convert.ChangeType(defaultValue, typeof(long)));
                return (T)Convert.ChangeType(res, typeof(T));
            }
            if (typeof(T) == typeof(float))
            {
                var res = this.GetValue(key, (float)Convert.ChangeType(defaultValue, typeof(float)));
                return (T)Convert.ChangeType(res, typeof(T));
            }
            if (typeof(T) == typeof(double))
            {
                var res = this.GetValue(key, (double)Convert.ChangeType(defaultValue, typeof(double)));
                return (T)Convert.ChangeType(res, typeof(T));
            }
            if (typeof(T) == typeof(DateTime))
            {
                var res = this.GetValue(key, (DateTime)Convert.ChangeType(defaultValue, typeof(DateTime)));
                return (T)Convert.ChangeType(res, typeof(T));
            }
            // Reached for every other serializable type whether or not an entry exists. A missing
            // file or a failed deserialization both end in the catch and return defaultValue.
            if (typeof(T).IsSerializable)
            {

                try
                {
                    var path = Path.Combine(ApplicationTools.GetLocalAppDataPath(this.AppName), (key ?? typeof(T).Name));
                    if (!path.EndsWith(".xml"))
                    {
                        path += ".xml";
                    }

                    var myXmlSerializerObj = new XmlSerializer(typeof(T));

                    lock (_syncLock)
                    {
                        if (File.Exists(path))
                        {
                            using (var myReader = new FileStream(path, FileMode.OpenOrCreate))
                            {
                                return (T)myXmlSerializerObj.Deserialize(myReader);
                            }
                        }
                        throw new ApplicationException("File " + path + "for serializable type " + typeof(T).Name + " does not exist.");
                    }
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
            throw new ApplicationException("Unsupported Type " + typeof(T) + " forSettingsKeeper");
        }

        public bool SetEntry(string key, int value)
        {
            return SetEntry(key, value.ToString());
        }

        /// <summary>
        /// GetValue(bool) compares only against "1", so any other stored text reads back as false.
        /// </summary>
        public bool SetEntry(string key, bool value)
        {
            return SetEntry(key, value ? "1" : "0");
        }

        /// <summary>
        /// The "R" format round-trips the double. It is written and parsed with the current
        /// culture, so the decimal separator has to match between writing and reading.
        /// </summary>
        public bool SetEntry(string key, double value)
        {
            return SetEntry(key, value.ToString("R"));
        }

        /// <summary>
        /// Only DateValue is set and Value stays null, so reading this key as a string gives null.
        /// </summary>
        public bool SetEntry(string key, DateTime value)
        {
            return SetEntry(key, null, value);
        }

        public bool SetEntry(string key, string category, int value)
        {
            return SetEntry(key, category, value.ToString());
        }

        public bool SetEntry(string key, string category, double value)
        {
            return SetEntry(key, category, value.ToString("R"));
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so after the first failed removal no further entries are
        /// removed, yet the loop continues. With IniManager the loop walks the old list while
        /// RemoveEntry swaps in a new one, so enumeration is not disturbed. Files written by
        /// Set&lt;T&gt; are left in place.
        /// </summary>
        public bool ClearAllEntries()
        {
            bool res = true;
            foreach (var entry in GetAllEntries())
            {
                res = res && RemoveEntry(entry);
            }
            return res;
        }

        #endregion Interface IKeyValueStore

        #region Static methods

        /// <summary>
        /// Builds a temporary manager through the Init taking a SettingsKeeper, which throws for
        /// MANAGER_TYPE_INI.
        /// </summary>
        public static bool RemoveSettingsFile(ManagerType type, String appName)
        {
            IManager manager = ManagerFactory.CreateManager(type, appName);
            manager.Init(appName, (SettingsKeeper)null);
            return manager.RemoveSettingsFile(appName);
        }

        public static bool CreateNewSettingsFile(ManagerType type, String appName, Boolean overwriteExistingFile)
        {
            IManager manager = ManagerFactory.CreateManager(type, appName);
            manager.Init(appName, (SettingsKeeper)null);
            return manager.CreateNewSettingsFile(appName, overwriteExistingFile);
        }

        #endregion Static methods

        #region Convenience methods

        public SettingEntry GetEntry(string key)
        {
            return GetEntry(key, null);
        }

        public List<SettingEntry> GetEntriesThatStartWith(string pattern)
        {
            return GetEntriesThatStartWith(pattern, null);
        }

        public List<SettingEntry> GetAllEntries()
        {
            return GetAllEntries(null);
        }

        #endregion

        #region Interface implementation

        public SettingEntry GetEntry(string key, string category)
        {
            lock (_syncLock)
            {
                return this._manager.GetEntry(key, category);
            }
        }

        public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
        {
            lock (_syncLock)
            {
                return this._manager.GetEntriesThatStartWith(pattern, category);
            }
        }

        public List<SettingEntry> GetAllEntries(string category)
        {
            lock (_syncLock)
            {
                return this._manager.GetAllEntries(category);
            }
        }

        #endregion

        #region Convenience methods

        public bool SetEntry(string key, string category, DateTime value)
        {
            return SetEntry(new SettingEntry(key, category, null, value));
        }

        public bool SetEntry(string key, string category, string value)
        {
            return SetEntry(new SettingEntry(key, category, value, null));
        }

        #endregion

        #region Interface implementation - This is what is implemented in a specific Store mechanism

        public bool SetEntry(SettingEntry se)
        {
            lock (_syncLock)
            {
                return this._manager.SetEntry(se);
            }
        }

        /// <summary>
        /// Entries known to the manager are removed by key, whatever their category. Otherwise the
        /// key is treated as the name of a file written by Set&lt;T&gt;; the method returns false
        /// when no such file exists. The entry is looked up again inside the lock, so it is fetched
        /// twice.
        /// </summary>
        public bool RemoveEntry(string key)
        {
            // If this is an item parse by the parser, handle in the old way.
            if (GetEntry(key) != null)
            {
                lock (_syncLock)
                {
                    return this._manager.RemoveEntry(GetEntry(key));
                }
            }
            // Otherwise, search for the file to remove it
            else
            {
                var path = Path.Combine(ApplicationTools.GetLocalAppDataPath(this.AppName), (key));
                if (!path.EndsWith(".xml"))
                {
                    path += ".xml";
                }
                if (File.Exists(path))
                {
                    lock (_syncLock)
                    {
                        File.Delete(path);
                    }
                    return true;
                }
                return false;
            }
        }

        public bool RemoveEntry(SettingEntry se)
        {
            lock (_syncLock)
            {
                return this._manager.RemoveEntry(se);
            }
        }

        public bool RemoveEntry(ISettingEntry se)
        {
            lock (_syncLock)
            {
                return this._manager.RemoveEntry(se);
            }
        }

        #endregion Interface IKeyValueStore

        #region IValueReader

        /// <summary>
        /// A missing entry, a null value or text that does not parse, such as "abc", all return
        /// defaultValue.
        /// </summary>
        public int GetValue(string key, int defaultValue)
        {
            int res;
            SettingEntry entry = GetEntry(key);
            if (entry != null && int.TryParse(entry.Value, out res))
                return res;
            else
                return defaultValue;
        }

        /// <summary>
        /// Get&lt;long&gt; uses this to read values stored by Set&lt;long&gt; through ToString.
        /// </summary>
        public long GetValue(string key, long defaultValue)
        {
            long res;
            SettingEntry entry = GetEntry(key);
            if (entry != null && long.TryParse(entry.Value, out res))
                return res;
            else
                return defaultValue;
        }

        public float GetValue(string key, float defaultValue)
        {
            float res;
            SettingEntry entry = GetEntry(key);
            if (entry != null && float.TryParse(entry.Value, out res))
                return res;
            else
                return defaultValue;
        }

        public double GetValue(string key, double defaultValue)
        {
            double res;
            SettingEntry entry = GetEntry(key);
            if (entry != null && double.TryParse(entry.Value, out res))
                return res;
            else
                return defaultValue;
        }

        /// <summary>
        /// An existing entry with any value other than "1", including a null value from a date-only
        /// entry, gives false instead of the default.
        /// </summary>
        public bool GetValue(string key, bool defaultValue)
        {
            SettingEntry entry = GetEntry(key);
            return entry == null ? defaultValue : entry.Value == "1";
        }

        public string GetValue(string key, string defaultValue)
        {
            SettingEntry entry = GetEntry(key);
            // An existing entry with a null value returns null, not the default.
            return entry == null ? defaultValue : entry.Value;
        }

        public DateTime GetValue(string key, DateTime defaultValue)
        {
            SettingEntry entry = GetEntry(key);
            // Reads only DateValue, so an entry stored as text returns the default.
            return (entry != null && entry.DateValue != null) ? entry.DateValue.Value : defaultValue;
        }

        #endregion IValueReader
    }
}

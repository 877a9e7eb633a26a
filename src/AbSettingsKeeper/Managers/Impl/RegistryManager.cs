/*
 * Stores settings under HKEY_CURRENT_USER\Software\<COMPANY_NAME>\<appName>, one registry value
 * per populated field of an entry, named by the entry key plus a fixed suffix. No entries are
 * cached. Each lookup enumerates the key's value names, groups them back into SettingEntry objects
 * by the stripped key and then filters them. Only the Init overload taking a SettingsKeeper works;
 * it must run first because it sets the subkey path that every other method opens.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using AbSettingsKeeper.Interfaces;

using log4net;
using System.Reflection;

namespace AbSettingsKeeper.Managers.Impl
{
    class RegistryManager : IManager
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private String applicationName;

        /// <summary>
        /// Subkey path relative to HKEY_CURRENT_USER; it is null until Init runs.
        /// </summary>
        private String keyname;

        /// <summary>
        /// Suffixes joined to a setting key to name its registry values. For example, key "Width"
        /// with a value and a category is stored as "Width.ext.value" and "Width.ext.category".
        /// </summary>
        private const String DATE_VALUE_EXTENSION = ".ext.dateValue";
        private const String TEXT_VALUE_EXTENSION = ".ext.value";
        private const String CATEGORY_EXTENSION = ".ext.category";


        #region Interface IManager Implementation

        /// <summary>
        /// Ignores instance and useLocalAppdata, creates the subkey when OpenSubKey reports it
        /// absent, and always returns true.
        /// </summary>
        public Boolean Init(String appName, SettingsKeeper instance, Boolean useLocalAppdata = true)
        {
            this.applicationName = appName;
            this.keyname = "Software\\" + SettingsKeeper.COMPANY_NAME + "\\" + this.applicationName;
            if (Registry.CurrentUser.OpenSubKey(keyname) == null)
            {
                Registry.CurrentUser.CreateSubKey(keyname);
            }
            return true;
        }

        public Boolean Init(String appName, String fileName, SettingsKeeper instance, Boolean useLocalAppdata = true)
        {
            throw new NotImplementedException("Init method for MANAGER_TYPE_INI");
        }

        public Boolean Init(String appName, String directoryPath)
        {
            throw new NotImplementedException("Init method for MANAGER_TYPE_INI");
        }

        public Boolean RemoveSettingsFile(String appName)
        {
            // appName is ignored. The one-argument DeleteSubKeyTree throws ArgumentException when
            // the subkey does not exist, so removing twice throws instead of returning false.
            Registry.CurrentUser.DeleteSubKeyTree(this.keyname);
            return true;
        }

        /// <summary>
        /// When overwriting, the subkey is deleted and then recreated empty. It is also created
        /// when missing, and the method always returns true unless the removal throws.
        /// </summary>
        public Boolean CreateNewSettingsFile(String appName, Boolean overwriteExistingFile)
        {
            if (overwriteExistingFile)
            {
                RemoveSettingsFile(appName);
            }
            if (Registry.CurrentUser.OpenSubKey(keyname) == null)
            {
                Registry.CurrentUser.CreateSubKey(keyname);
            }
            return true;
        }

        public bool RemoveEntry(ISettingEntry se)
        {
            return this.RemoveEntry((SettingEntry)se);
        }

        /// <summary>
        /// pathOnly is ignored; the registry path is returned in both cases.
        /// </summary>
        public string GetSettingsFileLocation(Boolean pathOnly)
        {
            return this.keyname;
        }

        /// <summary>
        /// A null entry or a missing subkey counts as success. Removal goes by key only, whatever
        /// the entry's category. DeleteValue with false does not throw for absent names, so each
        /// suffix can be tried blindly, along with a value named exactly by the key.
        /// </summary>
        public Boolean RemoveEntry(SettingEntry se)
        {
            try
            {
                if (se == null)
                    return true;
                RegistryKey curUser = Registry.CurrentUser;
                RegistryKey subKey = curUser.OpenSubKey(this.keyname, true);
                if (subKey != null)
                {
                    subKey.DeleteValue(se.Key, false);
                    subKey.DeleteValue(se.Key + TEXT_VALUE_EXTENSION, false);
                    subKey.DeleteValue(se.Key + DATE_VALUE_EXTENSION, false);
                    subKey.DeleteValue(se.Key + CATEGORY_EXTENSION, false);
                    subKey.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                logger.Error("Error when removing entry from registry: " + e, e);
            }
            return false;
        }

        public Boolean SetEntry(SettingEntry se)
        {
            try
            {
                if (se == null)
                    return true;

                // Clearing the old values first keeps fields that are now null from surviving an
                // earlier write. For example, an entry that once had a date and is now set with
                // only a text value loses the date.
                this.RemoveEntry(se);

                RegistryKey curUser = Registry.CurrentUser;
                RegistryKey subKey = curUser.OpenSubKey(this.keyname, true);
                if (subKey == null)
                {
                    subKey = Registry.CurrentUser.CreateSubKey(this.keyname);
                }

                if (subKey != null)
                {
                    if (se.Value != null)
                        subKey.SetValue(se.Key + TEXT_VALUE_EXTENSION, se.Value);

                    // Written in the round-trip "o" format so that GetAllEntries can parse it back
                    // with RoundtripKind, keeping the DateTimeKind.
                    if (se.DateValue != null)
                        subKey.SetValue(se.Key + DATE_VALUE_EXTENSION, se.DateValue.Value.ToString("o"));

                    // An empty category is not written, so on reading it comes back as null.
                    if (se.Category != null && se.Category.Length > 0)
                        subKey.SetValue(se.Key + CATEGORY_EXTENSION, se.Category);

                    subKey.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                logger.Error("Error when removing entry from registry: " + e, e);
            }
            return false;
        }

        /// <summary>
        /// Reads every value of the subkey through GetAllEntries with the category filter on each
        /// call. A null key never matches, so it returns null.
        /// </summary>
        public SettingEntry GetEntry(string key, string category)
        {
            List<SettingEntry> entries = GetAllEntries(category);
            foreach (SettingEntry entry in entries)
            {
                if (entry.Key.Equals(key))
                    return entry;
            }
            return null;
        }

        /// <summary>
        /// Unlike IniManager, a null pattern makes StartsWith throw ArgumentNullException.
        /// </summary>
        public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
        {
            List<SettingEntry> entries = new List<SettingEntry>();
            List<SettingEntry> all = GetAllEntries(category);
            foreach (SettingEntry entry in all)
            {
                if (entry.Key.StartsWith(pattern))
                    entries.Add(entry);
            }
            return entries;
        }

        /// <summary>
        /// Each call builds fresh SettingEntry objects, so changing them does not touch the
        /// registry. A missing subkey yields an empty list. Values whose names carry none of the
        /// suffixes are skipped.
        /// </summary>
        public List<SettingEntry> GetAllEntries(string category)
        {
            List<SettingEntry> entries = new List<SettingEntry>();
            Dictionary<string, SettingEntry> entryMap = new Dictionary<string, SettingEntry>();
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(this.keyname);
            if (subKey != null)
            {
                String[] valueNames = subKey.GetValueNames();
                foreach (String s in valueNames)
                {
                    if (IsSettingEntry(s))
                    {
                        String key = ExtractKey(s);
                        if (key != null)
                        {
                            // Whichever suffixed value of a key is met first creates its entry;
                            // the later ones fill in the remaining fields.
                            if (!entryMap.ContainsKey(key))
                            {
                                SettingEntry se = new SettingEntry();
                                se.Key = key;
                                entryMap.Add(key, se);
                            }
                            SettingEntry entry = entryMap[key];
                            if (s.EndsWith(TEXT_VALUE_EXTENSION))
                            {
                                entry.Value = (String)subKey.GetValue(s);
                            }
                            else if (s.EndsWith(CATEGORY_EXTENSION))
                            {
                                entry.Category = (String)subKey.GetValue(s);
                            }
                            else
                            {
                                // Only the date suffix reaches this branch, because IsSettingEntry
                                // has already filtered the names. A date that fails to parse is
                                // logged and leaves DateValue null.
                                try
                                {
                                    entry.DateValue = DateTime.Parse((String)subKey.GetValue(s), null, System.Globalization.DateTimeStyles.RoundtripKind);
                                }
                                catch (Exception e)
                                {
                                    logger.Warn("Error when parsind date value: " + e, e);
                                }
                            }
                        }
                    }
                }
            }
            entries.AddRange(entryMap.Values);
            // A null or empty category returns every entry; otherwise only exact, case-sensitive
            // category matches are kept.
            if (category != null && category.Length > 0)
            {
                List<SettingEntry> inCategory = new List<SettingEntry>();
                foreach (SettingEntry se in entries)
                {
                    if (se.Category != null && se.Category.Equals(category))
                    {
                        inCategory.Add(se);
                    }
                }
                entries = inCategory;
            }
            return entries;
        }

        #endregion Interface IManager

        #region Private methods

        private static Boolean IsSettingEntry(String s)
        {
            if (s == null)
            {
                return false;
            }
            return (s.EndsWith(TEXT_VALUE_EXTENSION) || s.EndsWith(DATE_VALUE_EXTENSION) || s.EndsWith(CATEGORY_EXTENSION));
        }

        /// <summary>
        /// Strips whichever suffix is present, so "Width.ext.dateValue" becomes "Width". A null
        /// name comes back as null, and a name with no suffix gives an empty string.
        /// </summary>
        private static String ExtractKey(String s)
        {
            if (s == null)
            {
                return s;
            }
            if (s.EndsWith(TEXT_VALUE_EXTENSION))
            {
                return s.Substring(0, s.Length - TEXT_VALUE_EXTENSION.Length);
            }
            else if (s.EndsWith(DATE_VALUE_EXTENSION))
            {
                return s.Substring(0, s.Length - DATE_VALUE_EXTENSION.Length);
            }
            else if (s.EndsWith(CATEGORY_EXTENSION))
            {
                return s.Substring(0, s.Length - CATEGORY_EXTENSION.Length);
            }
            return "";
        }
        #endregion Private methods
    }
}

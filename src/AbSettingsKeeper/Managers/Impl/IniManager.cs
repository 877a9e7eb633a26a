/*
 * Keeps every setting in an in-memory list that mirrors a "<appName>.settings.xml" file in a
 * caller-chosen folder, read and written whole through SerializationHelper. Only the
 * directory-based Init works; it must run first, because it sets the name and folder that every
 * file operation uses, and it loads the existing file. The lookups scan the list in memory. Each
 * SetEntry or RemoveEntry rewrites the whole file.
 */
using AbCommons.Serialization;
using AbCommons.Tools.Application;
using AbSettingsKeeper.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

using log4net;
using System.Reflection;

namespace AbSettingsKeeper.Managers.Impl
{
    class IniManager : IManager
    {
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Replaced wholesale by Load and RemoveEntry, and returned as-is by GetAllEntries(null),
        /// so callers can hold a reference to it.
        /// </summary>
        List<SettingEntry> entries = new List<SettingEntry>();

        private string applicationName;
        private string appDataFolder;

        #region Interface IManager Implementation

        /// <summary>
        /// The two overloads that take a SettingsKeeper both throw, so this manager can only be set
        /// up through the directory-based Init.
        /// </summary>
        public bool Init(String appName, SettingsKeeper instance, Boolean useLocalAppdata = true)
        {
            throw new NotImplementedException("Not implemented for IniManager");
        }

        public bool Init(String appName, String fileName, SettingsKeeper instance, Boolean useLocalAppdata = true)
        {
            throw new NotImplementedException("Not implemented for IniManager");
        }

        /// <summary>
        /// Returns false only when a settings file exists but cannot be deserialized; a missing
        /// file leaves the list empty and returns true.
        /// </summary>
        public bool Init(String appName, String directoryPath)
        {
            this.applicationName = appName;
            this.appDataFolder = directoryPath;

            if (!Directory.Exists(appDataFolder))
            {
                Directory.CreateDirectory(appDataFolder);
            }

            return Load();
        }

        /// <summary>
        /// appName is ignored; the path comes from the fields set in Init. Only the file is
        /// deleted, so the in-memory entries remain and the next save writes them to a new file.
        /// </summary>
        public bool RemoveSettingsFile(String appName)
        {
            String file = GetFileName();
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                // The result comes from checking again rather than from the delete call, so a file
                // that still exists afterwards yields false.
                return !File.Exists(file);
            }
            catch (Exception e)
            {
                logger.Warn("Unable to remove settings file '" + file + "': " + e, e);
            }
            return false;
        }

        public bool CreateNewSettingsFile(string appName, Boolean overwriteExistingFile)
        {
            // Nothing is created here: the method returns true when not overwriting, otherwise
            // whatever removing the file returned.
            return (!overwriteExistingFile || RemoveSettingsFile(appName));
        }

        /// <summary>
        /// Returns the first match in list order. A null category matches entries in any category,
        /// and a null key always gives null.
        /// </summary>
        public SettingEntry GetEntry(string key, string category)
        {
            if (key == null)
                return null;
            foreach (SettingEntry se in this.entries)
            {
                if (se.Key != null)
                {
                    if (category == null)
                    {
                        if (se.Key.Equals(key))
                            return se;
                    }
                    else
                    {
                        if (se.Category != null && se.Category.Equals(category) && se.Key.Equals(key))
                            return se;
                    }
                }
            }
            return null;
        }

        public List<SettingEntry> GetEntriesThatStartWith(string pattern, string category)
        {
            List<SettingEntry> entries = new List<SettingEntry>();
            foreach (SettingEntry se in this.entries)
            {
                if (se.Key != null)
                {
                    if (category == null)
                    {
                        // A null pattern selects every entry with a non-null key.
                        if ((pattern == null) || (se.Key.StartsWith(pattern)))
                            entries.Add(se);
                    }
                    else
                    {
                        if (se.Category != null && se.Category.Equals(category))
                        {
                            if (pattern == null || se.Key.StartsWith(pattern))
                                entries.Add(se);
                        }
                    }
                }
            }
            return entries;
        }

        public List<SettingEntry> GetAllEntries(string category)
        {
            // This is the live list, not a copy, so changing it alters the manager's state without
            // saving.
            if (category == null)
                return this.entries;

            List<SettingEntry> entries = new List<SettingEntry>();
            foreach (SettingEntry se in this.entries)
            {
                if (se.Category != null && se.Category.Equals(category))
                    entries.Add(se);
            }
            return entries;
        }

        #endregion

        #region Convenience methods

        /// <summary>
        /// RemoveEntry already saves, so this writes the file twice. Matching uses
        /// SettingEntry.Equals, which compares keys only, so setting ("Width", "ui") replaces an
        /// existing ("Width", "print").
        /// </summary>
        public bool SetEntry(SettingEntry se)
        {
            RemoveEntry(se);
            this.entries.Add(se);
            return this.Save();
        }

        /// <summary>
        /// Rebuilds the list without every entry equal to se, so duplicates all go. It saves even
        /// when nothing matched and returns true only if the save succeeded and at least one entry
        /// matched.
        /// </summary>
        public bool RemoveEntry(SettingEntry se)
        {
            bool found = false;
            List<SettingEntry> newList = new List<SettingEntry>();
            foreach (SettingEntry o in this.entries)
            {
                if (!o.Equals(se))
                {
                    newList.Add(o);
                }
                if (o.Equals(se))
                {
                    found = true;
                }
            }
            this.entries = newList;
            return (this.Save() && found);
        }

        public bool RemoveEntry(ISettingEntry se)
        {
            // Throws InvalidCastException if se is some other ISettingEntry implementation.
            return this.RemoveEntry((SettingEntry)se);
        }

        public string GetSettingsFileLocation(bool pathOnly)
        {
            if (pathOnly)
                return GetFolderName();
            else
                return GetFileName();
        }

        #endregion Convenience Methods

        #region Loading/Saving/Parsing 

        private bool Load()
        {
            String file = GetFileName();
            // A missing file is not an error. When deserializing fails, the list keeps its
            // previous contents.
            if (File.Exists(file))
            {
                try
                {
                    // For a serializable class/struct
                    this.entries = (List<SettingEntry>)SerializationHelper.Deserialize(this.entries.GetType(), file);
                }
                catch (Exception e)
                {
                    logger.Error("Error when reading setting values for " + this.applicationName + ": "
                        + e, e);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns SerializationHelper's own result from the first attempt that does not throw.
        /// After four failed attempts, each followed by a one-second pause, it logs the last
        /// exception and returns false, having blocked for about four seconds.
        /// </summary>
        private bool Save()
        {
            // Try up to 4 times to save the file because this may interfere with another process
            // that writes as well.
            Exception lastException = null;
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    // Save the serializable class/struct to the file
                    return SerializationHelper.Serialize(this.entries, GetFileName());
                }
                catch (Exception e)
                {
                    lastException = e;
                    Thread.Sleep(1000);
                }
            }
            logger.Error("Error when saving setting values: " + lastException, lastException);
            return false;
        }

        #endregion Loading/Saving/Parsing

        private string GetFileName()
        {
            // For example, folder "/data" and app "Editor" give "/data/Editor.settings.xml".
            return Path.Combine(GetFolderName(), this.applicationName + ".settings.xml");
        }

        private string GetFolderName()
        {
            return this.appDataFolder;
        }
    }
}

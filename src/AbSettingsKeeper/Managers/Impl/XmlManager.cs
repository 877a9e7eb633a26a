/*
 * Keeps application settings as an in-memory list of SettingEntry objects, mirrored to an XML file
 * in a per-application folder. One of the Init overloads must run first: it fixes the base folder,
 * creates the company and application subfolders, and loads the file into the list. Lookups read
 * only the in-memory list. SetEntry and RemoveEntry change the list and then rewrite the whole
 * file through Save. The file path is rebuilt on each call from appDataFolder, the optional
 * _fileName and applicationName.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AbCommons.Serialization;
using AbSettingsKeeper.Managers;
using log4net;
using System.Reflection;
using System.Threading;

namespace AbSettingsKeeper.Managers.Impl
{
    class XmlManager : IManager
    {
        /// <summary>
        /// Working copy of every setting. Load and RemoveEntry replace it with a new list rather
        /// than editing it, so a list returned earlier by GetAllEntries(null) stops reflecting
        /// later changes.
        /// </summary>
        private List<SettingEntry> entries = new List<SettingEntry>();
        private String applicationName;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Leaves _fileName untouched, so the default "&lt;appName&gt;.settings.xml" name applies
        /// unless an earlier Init call set a custom one. The instance argument is not used.
        /// </summary>
        public Boolean Init(String appName, SettingsKeeper instance, Boolean useLocalAppdata = true)
        {
            this.applicationName = appName;
            this.appDataFolder = useLocalAppdata ? getLocalAppDataFolder() : getAppDataFolder();
            initFolderIfNecessary();
            return this.Load();
        }
        public Boolean Init(String appName, String fileName, SettingsKeeper instance, Boolean useLocalAppdata = true)
        {
            // Stored without an extension, because getFileName appends ".xml". For example,
            // "prefs" becomes prefs.xml inside the application folder.
            this._fileName = fileName;
            this.applicationName = appName;
            this.appDataFolder = useLocalAppdata ? getLocalAppDataFolder() : getAppDataFolder();
            initFolderIfNecessary();
            return this.Load();
        }

        public Boolean Init(String appName, String directoryPath)
        {
            this.applicationName = appName;
            // Adds a separator only when the path lacks a trailing backslash, so "C:\cfg" becomes
            // "C:\cfg\" on Windows. The company and application subfolders are still created under
            // this directory. A null directoryPath throws here.
            if (!directoryPath.EndsWith(@"\"))
            {
                directoryPath += Path.DirectorySeparatorChar;
            }
            this.appDataFolder = directoryPath;

            initFolderIfNecessary();
            return this.Load();
        }

        /// <summary>
        /// The appName argument is ignored; the path comes from the state set by Init. The method
        /// returns true whenever the file is absent afterwards, including when it never existed.
        /// I/O exceptions are logged and yield false.
        /// </summary>
        public Boolean RemoveSettingsFile(String appName)
        {
            String fName = this.getFileName();
            try
            {
                if(File.Exists(fName)) {
                    File.Delete(fName);
                }
                return !File.Exists(fName);
            }
            catch (Exception e)
            {
                logger.Warn("Unable to remove settings file '" + fName + "': " + e, e);
            }
            return false;
        }

        /// <summary>
        /// Writes nothing and leaves the in-memory list as it is. With overwriteExistingFile false
        /// it just returns true; otherwise it reports whether the old file is gone. A file appears
        /// only on the next Save.
        /// </summary>
        public Boolean CreateNewSettingsFile(String appName, Boolean overwriteExistingFile)
        {
            return !overwriteExistingFile || RemoveSettingsFile(appName);
        }

        /// <summary>
        /// Returns the first match from a linear scan, skipping entries whose Key is null. A null
        /// category matches on key alone, whatever category the entry has. A non-null category,
        /// including String.Empty, needs exact case-sensitive equality on both category and key.
        /// </summary>
        public SettingEntry GetEntry(String key, String category)
        {
            if (key == null)
            {
                return null;
            }
            foreach (SettingEntry se in this.entries)
            {
                if (se.Key == null)
                {
                    continue;
                }
                if (category == null)
                {
                    if (!se.Key.Equals(key))
                    {
                        continue;
                    }
                    return se;
                }
                if (se.Category != null && se.Category.Equals(category) && se.Key.Equals(key))
                {
                    return se;
                }
            }
            return null;
        }

        /// <summary>
        /// Follows the same category rule as GetEntry, and a null pattern matches every key. For
        /// example, pattern "ui." with a null category returns "ui.width" and "ui.height" from any
        /// category. StartsWith(String) compares using the current culture.
        /// </summary>
        public List<SettingEntry> GetEntriesThatStartWith(String pattern, String category)
        {
            List<SettingEntry> matches = new List<SettingEntry>();
            foreach (SettingEntry se in this.entries)
            {
                if (se.Key == null)
                {
                    continue;
                }
                if (category == null)
                {
                    if (pattern == null || se.Key.StartsWith(pattern))
                    {
                        matches.Add(se);
                        continue;
                    }
                }
                else if (se.Category != null && se.Category.Equals(category) && (pattern == null || se.Key.StartsWith(pattern)))
                {
                    matches.Add(se);
                }
            }
            return matches;
        }

        public List<SettingEntry> GetAllEntries(String category)
        {
            // Returns the live internal list rather than a copy, so caller edits change the stored
            // settings until the next Load or RemoveEntry replaces the list.
            if (category == null)
            {
                return entries;
            }
            List<SettingEntry> all = new List<SettingEntry>();
            foreach (SettingEntry entry in entries)
            {
                if (entry.Category != null && entry.Category.Equals(category))
                {
                    all.Add(entry);
                }
            }
            return all;
        }

        /// <summary>
        /// Updates by removing every entry equal to se and then appending se, so an updated entry
        /// moves to the end of the list. RemoveEntry's result is ignored. The file is written once
        /// inside RemoveEntry and again here, and only this second Save decides the return value.
        /// </summary>
        public Boolean SetEntry(SettingEntry se)
        {
            this.RemoveEntry(se);
            this.entries.Add(se);
            return this.Save();
        }

        public Boolean RemoveEntry(SettingEntry se)
        {
            Boolean returnValue = false;
            // Builds a new list without the entries equal to se, so duplicates are removed too.
            List<SettingEntry> copy = new List<SettingEntry>();
            foreach (SettingEntry sentry in this.entries)
            {
                if (!sentry.Equals(se))
                {
                    copy.Add(sentry);
                }
                if (sentry.Equals(se))
                {
                    returnValue = true;
                }
            }
            this.entries = copy;
            // The file is rewritten even when nothing matched. The result is true only if an entry
            // was removed and the save succeeded; removing an absent entry returns false.
            return this.Save() //if this returns true and returnvalue is true 
                    & returnValue;
        }

        public Boolean RemoveEntry(AbSettingsKeeper.Interfaces.ISettingEntry se)
        {
            // Any ISettingEntry that is not a SettingEntry makes this cast throw
            // InvalidCastException.
            return this.RemoveEntry((SettingEntry)se);
        }

        private Boolean Load()
        {
            String fName = this.getFileName();
            // A missing file counts as success and leaves the list unchanged, which is empty after
            // construction.
            if (File.Exists(fName))
            {
                try
                {
                    this.entries = (List<SettingEntry>)SerializationHelper.Deserialize(this.entries.GetType(), 
                                fName);
                }
                catch (Exception e)
                {
                    logger.Error("Error when reading setting values for " + this.applicationName + ": " + e, e);
                    // Waits one second and tries once more. The method still returns false, even
                    // when the retry succeeds and replaces the entries.
                    Thread.Sleep(1000);
                    try
                    {
                        this.entries = (List<SettingEntry>)SerializationHelper.Deserialize(this.entries.GetType(), 
                                    fName);
                    }
                    catch (Exception)
                    {
                        // Logs the first exception, e, not the one from the retry.
                        logger.Error("Error when reading setting values for " + 
                                this.applicationName + " for another time: " + e, e);
                    }
                    return false;
                }
            }
            return true;
        }

        private Boolean Save()
        {
            Exception lastException = null;
            for (Int32 i = 0; i < 4; i++)
            {
                try
                {
                    return SerializationHelper.Serialize(this.entries, this.getFileName());
                }
                catch (Exception e)
                {
                    lastException = e;
                    // On a failure it returns false at once, while a thread-pool item waits two
                    // seconds and writes again. That item serializes whatever the list holds at
                    // that moment and only logs a second failure, so callers see false even if the
                    // background write succeeds.
                    ThreadPool.QueueUserWorkItem(delegate(Object state)
                    {
                        Thread.Sleep(2000);
                        try
                        {
                            SerializationHelper.Serialize(this.entries, this.getFileName());
                        }
                        catch (Exception)
                        {
                            logger.Error("Error when saving setting values (tried once more): " + lastException, lastException);
                        }

                    });
                    return false;
                }

            }
            //only if we reach this point there was an error
            logger.Error("Error when saving setting values: " + lastException, lastException);
            return false;
        }

        /// <summary>
        /// Base folder ending in a separator, set by Init; the company and application folders go
        /// beneath it.
        /// </summary>
        private String appDataFolder;
        /// <summary>
        /// Throws when the local application data path is null or empty. It appends a trailing
        /// separator so that names can be concatenated directly.
        /// </summary>
        private static String getLocalAppDataFolder()
        {
            String folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            if (folder == null)
            {
                throw new Exception("Cannot find locaclappdata settings folder.");
            }
            if (String.IsNullOrEmpty(folder))
            {
                throw new Exception("Cannot find settings folder.");
            }
            if (!folder.EndsWith(@"\"))
            {
                folder += Path.DirectorySeparatorChar;
            }

            return folder;
        }

        /// <summary>
        /// Same as getLocalAppDataFolder, but for the roaming ApplicationData folder.
        /// </summary>
        private static String getAppDataFolder()
        {
            String folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            if (folder == null)
            {
                throw new Exception("Cannot find appdata settings folder.");
            }
            if (String.IsNullOrEmpty(folder))
            {
                throw new Exception("Cannot find settings folder.");
            }
            if (!folder.EndsWith(@"\"))
            {
                folder += Path.DirectorySeparatorChar;
            }

            return folder;
        }

        private String _fileName;
        /// <summary>
        /// For application "Demo", this gives
        /// &lt;base&gt;&lt;COMPANY_NAME&gt;\Demo\Demo.settings.xml; with _fileName "prefs" it gives
        /// &lt;base&gt;&lt;COMPANY_NAME&gt;\Demo\prefs.xml.
        /// </summary>
        private String getFileName()
        {
            if (String.IsNullOrEmpty(_fileName))
            {
                return getFolderName() + this.applicationName + ".settings.xml";
            }
            return getFolderName() + this._fileName + ".xml";
        }

        private String getFolderName()
        {
            // Must match the folders that initFolderIfNecessary creates, or Load and Save would
            // point at a directory that does not exist.
            return this.appDataFolder + SettingsKeeper.COMPANY_NAME + Path.DirectorySeparatorChar + this.applicationName + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Creates the company folder first and then the application folder inside it. Exceptions
        /// from CreateDirectory propagate out of Init.
        /// </summary>
        private Boolean initFolderIfNecessary()
        {
            String fullPath = this.appDataFolder;
            fullPath += SettingsKeeper.COMPANY_NAME;
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
            fullPath = fullPath + Path.DirectorySeparatorChar + this.applicationName;
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
            return true;
        }

        /// <summary>
        /// With pathOnly, returns the folder with its trailing separator; otherwise returns the
        /// full file path. Neither case checks that the file exists.
        /// </summary>
        public String GetSettingsFileLocation(Boolean pathOnly)
        {
            if (pathOnly)
            {
                return this.getFolderName();
            }
            return this.getFileName();
        }
    }
}

using System;
using System.Collections.Generic;
using AbSettingsKeeper.Interfaces;

namespace AbSettingsKeeper.Managers
{
    /// <summary>
    /// Storage backend behind SettingsKeeper. One of the Init overloads must run first. In
    /// XmlManager, Init fixes the application name and folder, creates the folders and loads the
    /// file. Every later member works on that file, so the appName passed to RemoveSettingsFile and
    /// CreateNewSettingsFile is not used there. In XmlManager the fileName given to Init gets
    /// ".xml" appended. A directoryPath takes the place of the AppData root, and the company and
    /// application folders are still created beneath it. A null category matches entries in any
    /// category, while a non-null one must equal the entry's category exactly. SetEntry replaces
    /// any equal entry and saves at once. RemoveEntry(ISettingEntry) accepts only SettingEntry
    /// instances there, since it casts. CreateNewSettingsFile only removes an existing file when
    /// asked; the file is written by the next save.
    /// </summary>
    interface IManager
    {
        /// <summary>
        /// Load the default file, generally called when the application is first starting after the manager registration.
        /// </summary>
        /// <param name="appName">the name of the application</param>
        /// <param name="instance">the settings keeper singleton instance (some managers make use of it)</param>
        /// <param name="useLocalAppdata">use AppData/Local instead of AppData/Roaming</param>
        /// <returns>True if loading of the correct settings file was successful. False if there was any problem.</returns>
        Boolean Init(String appName, SettingsKeeper instance, Boolean useLocalAppdata = true);

        /// <summary>
        /// Load custom file, generally called when the application is first starting after the manager registration.
        /// </summary>
        /// <param name="appName">the name of the application</param>
        /// <param name="instance">the settings keeper singleton instance (some managers make use of it)</param>
        /// <param name="useLocalAppdata">use AppData/Local instead of AppData/Roaming</param>
        /// <returns>True if loading of the correct settings file was successful. False if there was any problem.</returns>
        Boolean Init(String appName, String fileName, SettingsKeeper instance, Boolean useLocalAppdata = true);

        /// <summary>
        /// Load the default file but in a custom directory specified by the user.
        /// </summary>
        /// <param name="appName">the name of the application</param>
        /// <param name="directoryPath">the custom directory path</param>
        /// <returns>True if loading of the correct settings file was successful. False if there was any problem.</returns>
        Boolean Init(String appName, String directoryPath);

        /// <summary>
        /// Delete the settings file, if it exists.
        /// </summary>
        /// <param name="appName">the name of the application</param>
        /// <returns>True if the settings file has been removed. False if there was any problem.</returns>
        Boolean RemoveSettingsFile(String appName);

        /// <summary>
        /// Creates a new (empty) settings file. If overwriteExistingFile is true, silently removes the file before 
        /// creating the new one.
        /// </summary>
        /// <param name="appName">the name of the application</param>
        /// <returns>True if successfull. False if there was any problem.</returns>
        Boolean CreateNewSettingsFile(String appName, Boolean overwriteExistingFile);

        /// <summary>
        /// Returns only the first entry that matches with the supplied key, 
        /// or null if there is no such an entry.
        /// </summary>
        /// <param name="key">The key of the entry to search for</param>
        /// <param name="category">The category to search for (String.Empty or null for no category).</param>
        /// <returns>The respective setting entry instance</returns>
        SettingEntry GetEntry(String key, String category);

        /// <summary>
        /// Given a supplied prefix, this method retrieves the list of keys and values that start with it.
        /// If category is supplied, then it filters its entries.
        /// </summary>
        /// <param name="pattern">The prefix that classifies the entries of interest.</param>
        /// <param name="category">The category to search for (String.Empty or null for no category).</param>
        /// <returns>The list of setting entries that present the supplied prefix.</returns>
        List<SettingEntry> GetEntriesThatStartWith(String pattern, String category);

        /// <summary>
        /// Retrieves all the entries within a certain category that were previously stored.
        /// </summary>
        /// <param name="category">The category to search for (String.Empty or null for no category).</param>
        /// <returns>the list of all entries under a category, could be empty</returns>
        List<SettingEntry> GetAllEntries(String category);

        /// <summary>
        /// Sets (or updates) the entry supplied.
        /// </summary>
        /// <param name="se">The entry to be set.</param>
        /// <returns>True in case of successful set, false otherwise</returns>
        Boolean SetEntry(SettingEntry se);

        /// <summary>
        /// Removes the entry supplied.
        /// </summary>
        /// <param name="se">The entry to be removed.</param>
        /// <returns>True in case of successful remotion, false otherwise</returns>
        Boolean RemoveEntry(SettingEntry se);

        /// <summary>
        /// Removes the entry supplied.
        /// </summary>
        /// <param name="se">The entry to be removed.</param>
        /// <returns>True in case of successful remotion, false otherwise</returns>
        Boolean RemoveEntry(ISettingEntry se);

        /// <summary>
        /// Returns the settings file location in the file system by returning the entire path and file name (can be optionally only the path) 
        /// where it is stored. *HINT* this may not work for custom folder xml files and returns null instead.
        /// </summary>
        /// <param name="pathOnly">only return the path, false will return both the path and the file name</param>
        /// <returns>the path or the path including the file name where the settings file is located on this customer's computer. NULL if there has been any problems with creating or initiating the file on this customer's computer.</returns>
        String GetSettingsFileLocation(Boolean pathOnly);
    }
}

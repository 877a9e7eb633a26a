using System;
using System.Collections.Generic;
using System.Linq;
using AbSettingsKeeper.Interfaces;

namespace AbSettingsKeeper.Managers
{
    public interface IManager
    {
        // Initialize the keeper with a name, the owning keeper and a flag whether
        // the local appdata should be used.
        Boolean Init(String appName, SettingsKeeper instance, Boolean useLocalAppdata = true);

        // For file based storage mechanisms we add another parameter - the filename to use
        Boolean Init(String appName, String fileName, SettingsKeeper instance, Boolean useLocalAppdata = true);

        // Initialize the keeper with a name and the folder to store the settings in
        Boolean Init(String appName, String directoryPath);

        // Removes the setting file from the default location.
        Boolean RemoveSettingsFile(String appName);

        // Creates a new settings file in the default folder for the current mechanism
        Boolean CreateNewSettingsFile(String appName, Boolean overwriteExistingFile);

        // Fetch methods
        SettingEntry GetEntry(String key, String category);
        List<SettingEntry> GetEntriesThatStartWith(String pattern, String category);
        List<SettingEntry> GetAllEntries(String category);

        // Store methods
        Boolean SetEntry(SettingEntry se);

        // Remove methods
        Boolean RemoveEntry(SettingEntry se);
        Boolean RemoveEntry(ISettingEntry se);

        // A description of the location where the settings are stored
        String GetSettingsFileLocation(Boolean pathOnly);
    }
}

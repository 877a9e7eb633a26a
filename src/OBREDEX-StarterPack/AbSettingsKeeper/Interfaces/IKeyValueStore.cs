using System;
using System.Collections.Generic;

namespace AbSettingsKeeper.Interfaces
{
    public interface IKeyValueStore<ISettingEntry>
    {
        #region String values

        // Fetch methods
        ISettingEntry GetEntry(String key);
        ISettingEntry GetEntry(String key, String category);
        List<ISettingEntry> GetEntriesThatStartWith(String pattern);
        List<ISettingEntry> GetEntriesThatStartWith(String pattern, String category);
        List<ISettingEntry> GetAllEntries();
        List<ISettingEntry> GetAllEntries(String category);

        // Store methods
        Boolean SetEntry(String key, String value);
        Boolean SetEntry(String key, String category, String value);
        Boolean SetEntry(ISettingEntry se);

        // Clear methods
        Boolean RemoveEntry(String key);
        Boolean RemoveEntry(ISettingEntry se);
        Boolean ClearAllEntries();

        #endregion String values

        #region String based serializable objects
        T Get<T>(String key, T defaultValue);
        bool Set<T>(String key, T value);
        #endregion String based serializable objects
    }
}

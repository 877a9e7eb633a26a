using System;

namespace AbSettingsKeeper.Interfaces
{
    public interface IKeyValueStore<E>  where E: ISettingEntry
    {
        /// <summary>
        /// Set entry in XML
        /// </summary>
        /// <typeparam name="T">the type of object to be stored, must be Serializable</typeparam>
        /// <param name="key">the key by which it can be referenced</param>
        /// <param name="value">the value to be stored, needs to be Serializable</param>
        /// <returns>true if writing successful, false otherwise</returns>
        Boolean Set<T>(String key, T value);

        /// <summary>
        /// Retrieve an entry
        /// </summary>
        /// <typeparam name="T">the type of object that is expected, must be Serializable</typeparam>
        /// <param name="key">the key by which it was referenced</param>
        /// <param name="defaultValue">the value to return if no value is found under the stored key</param>
        /// <returns>the stored object if found, defaultValue otherwise</returns>
        T Get<T>(String key, T defaultValue);

        /// <summary>
        /// retrievel all settings whose key strings start with a certain prefix
        /// </summary>
        /// <param name="prefix">the prefix wanted, null for all</param>
        /// <returns>A list of setting entries</returns>
        System.Collections.Generic.List<E> GetEntriesThatStartWith(String prefix);

        /// <summary>
        /// Remove an entry given its key
        /// </summary>
        /// <param name="key">remove the entry associated to this key</param>
        /// <returns>true if entry was previously stored, false if it was not</returns>
        Boolean RemoveEntry(String key);
    }
}

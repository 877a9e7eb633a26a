using System;
using System.Collections.Generic;

namespace AbSettingsKeeper.Interfaces
{
    /// <summary>
    /// Store of setting entries of type E. Plain string values live in entries found by key and
    /// optional category. The generic Get and Set pair keeps serializable objects under a key
    /// instead.
    /// </summary>
    public interface IKeyValueStore<E> where E : ISettingEntry
    {
        #region String values

        // Fetch methods
        E GetEntry(String key);
        E GetEntry(String key, String category);
        /// <summary>
        /// retrievel all settings whose key strings start with a certain prefix
        /// </summary>
        /// <param name="prefix">the prefix wanted, null for all</param>
        /// <returns>A list of setting entries</returns>
        List<E> GetEntriesThatStartWith(String pattern);
        List<E> GetEntriesThatStartWith(String pattern, String category);
        List<E> GetAllEntries();
        List<E> GetAllEntries(String category);

        // Store methods
        Boolean SetEntry(String key, String value);
        Boolean SetEntry(String key, String category, String value);
        Boolean SetEntry(E se);

        // Clear methods
        /// <summary>
        /// Remove an entry given its key
        /// </summary>
        /// <param name="key">remove the entry associated to this key</param>
        /// <returns>true if entry was previously stored, false if it was not</returns>
        Boolean RemoveEntry(String key);
        Boolean RemoveEntry(E se);
        Boolean ClearAllEntries();

        #endregion String values

        #region String based serializable objects
        /// <summary>
        /// Retrieve an entry
        /// </summary>
        /// <typeparam name="T">the type of object that is expected, must be Serializable</typeparam>
        /// <param name="key">the key by which it was referenced</param>
        /// <param name="defaultValue">the value to return if no value is found under the stored key</param>
        /// <returns>the stored object if found, defaultValue otherwise</returns>
        T Get<T>(String key, T defaultValue);

        /// <summary>
        /// Set entry in XML
        /// </summary>
        /// <typeparam name="T">the type of object to be stored, must be Serializable</typeparam>
        /// <param name="key">the key by which it can be referenced</param>
        /// <param name="value">the value to be stored, needs to be Serializable</param>
        /// <returns>true if writing successful, false otherwise</returns>
        bool Set<T>(String key, T value);
        #endregion String based serializable objects
    }
}

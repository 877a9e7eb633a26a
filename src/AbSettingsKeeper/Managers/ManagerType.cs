namespace AbSettingsKeeper.Managers
{
    /// <summary>
    /// Selects the storage backend; each member's summary states where entries are kept.
    /// </summary>
    public enum ManagerType
    {
        /// <summary>
        /// Let's use this class to store data entries in an xml file. 
        /// </summary>
        MANAGER_TYPE_XML,
        /// <summary>
        /// Let's use this class to store data entries in the Windows registry.
        /// </summary>
        MANAGER_TYPE_REGISTRY,
        /// <summary>
        /// Let's use this class to store data entries in access db
        /// </summary>
        MANAGER_TYPE_MSACCESS,
        /// <summary>
        /// Let's use this class to store data entries in an ini file.
        /// </summary>
        MANAGER_TYPE_INI,
    }

}

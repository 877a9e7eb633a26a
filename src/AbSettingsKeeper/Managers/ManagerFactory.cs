/*
 * Maps a ManagerType to a new storage manager that still needs Init: XML, registry or IniManager.
 * Any other value throws NotImplementedException, and appName is not used.
 */
using AbSettingsKeeper.Managers.Impl;
using System;

namespace AbSettingsKeeper.Managers
{
    class ManagerFactory
    {
        public static IManager CreateManager(ManagerType type, string appName)
        {
            if (type == ManagerType.MANAGER_TYPE_XML)
                return new XmlManager();
            else if (type == ManagerType.MANAGER_TYPE_REGISTRY)
                return new RegistryManager();
            else if (type == ManagerType.MANAGER_TYPE_INI)
                return new IniManager();
            else
                throw new NotImplementedException("Not implemented yet. - Please select another storage mechanism.");
        }
    }
}

// Stand-in for AbCommons, the maker's shared library, which can't be had here: only what AbSettingsKeeper calls.
using System;
using System.IO;

namespace AbCommons.Tools.Application
{
    public static class ApplicationTools
    {
        /// <summary>
        /// The application's own folder under the user's local application data.
        /// </summary>
        /// <param name="appName">the name of the application</param>
        /// <returns>the full path of that folder</returns>
        public static String GetLocalAppDataPath(String appName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
        }
    }
}

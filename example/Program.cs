/*
 * Writes each key=value argument into the named application's XML settings through one keeper,
 * then opens a second keeper on that name and prints the settings location and every entry it
 * reads back.
 */
using System;
using AbSettingsKeeper;
using AbSettingsKeeper.Managers;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Example.exe APP_NAME [key=value ...]");
                return 1;
            }
            var keeper = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, args[0]);
            for (int i = 1; i < args.Length; i++)
            {
                // Splitting into at most two parts keeps any later '=' inside the value, and a
                // bare key with no '=' gets an empty value.
                var pair = args[i].Split(new[] { '=' }, 2);
                keeper.SetEntry(pair[0], pair.Length > 1 ? pair[1] : "");
            }

            var reader = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, args[0]);
            Console.WriteLine(reader.GetSettingLocation(false));
            foreach (var entry in reader.GetAllEntries())
            {
                Console.WriteLine(entry.Key + " = " + entry.Value);
            }
            return 0;
        }
    }
}

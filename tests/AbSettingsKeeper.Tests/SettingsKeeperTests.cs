/*
 * xUnit tests for SettingsKeeper over its XML, INI and registry stores. Most tests write through
 * one keeper and read through a freshly built one, so a passing value has come from the store
 * rather than from the writing instance. Each test instance uses its own application name and temp
 * directory, and Dispose deletes every folder and registry key a store may have created. Other
 * assertions pin file names, folder choice, typed conversions, category and prefix filtering,
 * removal, and which store and constructor combinations throw.
 */
using System;
using System.IO;
using System.Linq;
using AbCommons.Tools.Application;
using AbSettingsKeeper;
using AbSettingsKeeper.Interfaces;
using AbSettingsKeeper.Managers;
using Microsoft.Win32;
using Xunit;

// The stores share the user's folders and Mono's registry.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AbSettingsKeeper.Tests
{
    /// <summary>
    /// Gives the typed Set and Get round trip an enum value to store and read back.
    /// </summary>
    public enum Shade { Light, Dark }

    /// <summary>
    /// Marked [Serializable], so Set stores it as its own XML file and Get rebuilds it.
    /// </summary>
    [Serializable]
    public class Window
    {
        public int Width;
        public string Title;
    }

    /// <summary>
    /// Same shape as Window but without [Serializable]; storing it is expected to throw
    /// ApplicationException.
    /// </summary>
    public class Unmarked
    {
        public int Width;
    }

    public class SettingsKeeperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own name and directory
        /// and cannot see values another test left behind.
        /// </summary>
        readonly string app = "AbSkTest" + Guid.NewGuid().ToString("N");
        readonly string dir = Path.Combine(Path.GetTempPath(), "AbSkTest" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Covers every place a test may write: the Obrotia folder under local and roaming app
        /// data, the temp directory, the plain local app data folder that objects go to, and the
        /// registry key. Passing false to DeleteSubKeyTree keeps it from throwing when the key is
        /// absent.
        /// </summary>
        public void Dispose()
        {
            foreach (var folder in new[] { Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.ApplicationData })
            {
                var path = Path.Combine(Environment.GetFolderPath(folder), "Obrotia", app);
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
            foreach (var path in new[] { dir, ApplicationTools.GetLocalAppDataPath(app) })
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotia\" + app, false);
        }

        /// <summary>
        /// INI has to go through the (name, directory) constructor, because the (type, name)
        /// constructor throws NotImplementedException for INI.
        /// </summary>
        SettingsKeeper Open(ManagerType type)
        {
            return type == ManagerType.MANAGER_TYPE_INI ? new SettingsKeeper(app, dir) : new SettingsKeeper(type, app);
        }

        /// <summary>
        /// True selects LocalApplicationData and false selects ApplicationData. The second SetEntry
        /// must replace the first, which is why exactly one entry is expected.
        /// </summary>
        [Theory]
        [InlineData(true, Environment.SpecialFolder.LocalApplicationData)]
        [InlineData(false, Environment.SpecialFolder.ApplicationData)]
        public void XmlStoreInAppData_ReadsBackAndReplaces(bool useLocalAppdata, Environment.SpecialFolder folder)
        {
            var keeper = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, useLocalAppdata);
            Assert.True(keeper.SetEntry("color", "red"));
            Assert.True(keeper.SetEntry("color", "blue"));

            var again = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, useLocalAppdata);
            Assert.Equal("blue", again.GetValue("color", "none"));
            Assert.Equal("blue", again.GetEntry("color").Value);
            Assert.Single(again.GetAllEntries());
            var folderPath = Path.Combine(Environment.GetFolderPath(folder), "Obrotia", app);
            Assert.Equal(Path.Combine(folderPath, app + ".settings.xml"), again.GetSettingLocation(false));
            Assert.True(File.Exists(again.GetSettingLocation(false)));
            // The folder form of the location is compared with its trailing separator trimmed.
            Assert.Equal(folderPath, again.GetSettingLocation(true).TrimEnd(Path.DirectorySeparatorChar));
        }

        [Fact]
        public void XmlStoreUnderOwnFileName_ReadsBack()
        {
            // The extra "window" argument makes the store file window.xml, which is separate from
            // the default store, so the default store does not see "width".
            new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, "window", app, true).SetEntry("width", "640");

            var again = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, "window", app, true);
            Assert.Equal("640", again.GetValue("width", "0"));
            Assert.Equal("window.xml", Path.GetFileName(again.GetSettingLocation(false)));
            Assert.True(File.Exists(again.GetSettingLocation(false)));
            Assert.Null(new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app).GetEntry("width"));
        }

        [Fact]
        public void StoreInChosenDirectory_ReadsBack()
        {
            new SettingsKeeper(app, dir).SetEntry("ini", "1");
            new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, dir).SetEntry("xml", "2");

            var ini = new SettingsKeeper(ManagerType.MANAGER_TYPE_INI, app, dir);
            Assert.Equal("1", ini.GetValue("ini", "0"));
            Assert.Equal(Path.Combine(dir, app + ".settings.xml"), ini.GetSettingLocation(false));
            var xml = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app, dir);
            Assert.Equal("2", xml.GetValue("xml", "0"));
            // Keys written through the INI keeper do not show up in the XML keeper for the same
            // directory.
            Assert.Null(xml.GetEntry("ini"));
            Assert.StartsWith(dir, xml.GetSettingLocation(false));
            Assert.True(File.Exists(xml.GetSettingLocation(false)));
        }

        [Fact]
        public void RegistryStore_ReadsBackTextDateAndCategory()
        {
            // The milliseconds check that the registry store keeps sub-second precision.
            var date = new DateTime(2026, 3, 4, 5, 6, 7, 890);
            var keeper = new SettingsKeeper(ManagerType.MANAGER_TYPE_REGISTRY, app);
            keeper.SetEntry("name", "Ada");
            keeper.SetEntry("born", date);
            // The three-argument form takes key, category and value, so "mode" is read back under
            // category "view".
            keeper.SetEntry("mode", "view", "dark");

            var again = new SettingsKeeper(ManagerType.MANAGER_TYPE_REGISTRY, app);
            Assert.Equal("Ada", again.GetValue("name", ""));
            Assert.Equal(date, again.GetValue("born", DateTime.MinValue));
            Assert.Equal("dark", again.GetEntry("mode", "view").Value);
            Assert.Equal(@"Software\Obrotia\" + app, again.GetSettingLocation(false));
            // The raw registry value name is the key plus ".ext.value", stored under HKCU at the
            // reported path.
            Assert.Equal("Ada", Registry.CurrentUser.OpenSubKey(again.GetSettingLocation(false)).GetValue("name.ext.value"));
        }

        [Fact]
        public void TypedValues_ReadBack()
        {
            var date = new DateTime(2026, 12, 10, 8, 30, 0);
            var keeper = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app);
            keeper.Set("s", "text");
            keeper.Set("b", true);
            keeper.Set("i", -42);
            keeper.Set("e", Shade.Dark);
            // This value is far beyond int range, so it checks that longs are not narrowed.
            keeper.Set("l", 636123456789012345L);
            keeper.Set("f", 1.25f);
            // Math.PI checks that doubles round-trip at full precision.
            keeper.Set("d", Math.PI);
            keeper.Set("t", date);

            var again = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app);
            Assert.Equal("text", again.Get("s", ""));
            Assert.True(again.Get("b", false));
            Assert.Equal(-42, again.Get("i", 0));
            Assert.Equal(Shade.Dark, again.Get("e", Shade.Light));
            Assert.Equal(636123456789012345L, again.Get("l", 0L));
            Assert.Equal(1.25f, again.Get("f", 0f));
            Assert.Equal(Math.PI, again.Get("d", 0.0));
            Assert.Equal(date, again.Get("t", DateTime.MinValue));
        }

        [Fact]
        public void TypedValues_MissingOrUnparsableGiveTheDefault()
        {
            var date = new DateTime(2000, 1, 1);
            var keeper = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app);
            // A missing key returns the given default for every type.
            Assert.Equal("dflt", keeper.Get("none", "dflt"));
            Assert.True(keeper.Get("none", true));
            Assert.Equal(7, keeper.Get("none", 7));
            Assert.Equal(8L, keeper.Get("none", 8L));
            Assert.Equal(date, keeper.Get("none", date));

            // Text that cannot be parsed as a number or date falls back to the default instead of
            // throwing.
            keeper.SetEntry("bad", "abc");
            Assert.Equal(7, keeper.GetValue("bad", 7));
            Assert.Equal(1.5f, keeper.GetValue("bad", 1.5f));
            Assert.Equal(2.5, keeper.GetValue("bad", 2.5));
            Assert.Equal(date, keeper.GetValue("bad", date));
        }

        [Fact]
        public void SerializableObjects_ReadBackAndRemove()
        {
            var keeper = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app);
            // With nothing stored, an object lookup returns the null default.
            Assert.Null(keeper.Get<Window>("main", null));
            Assert.True(keeper.Set("main", new Window { Width = 800, Title = "Main" }));
            // Objects are kept in a separate file named after the key, directly under
            // ApplicationTools' folder and not under Obrotia.
            var file = Path.Combine(ApplicationTools.GetLocalAppDataPath(app), "main.xml");
            Assert.True(File.Exists(file));

            var again = new SettingsKeeper(ManagerType.MANAGER_TYPE_XML, app);
            var window = again.Get<Window>("main", null);
            Assert.Equal(800, window.Width);
            Assert.Equal("Main", window.Title);
            // Removing the entry also deletes the object's file.
            Assert.True(again.RemoveEntry("main"));
            Assert.False(File.Exists(file));
            Assert.Null(again.Get<Window>("main", null));

            Assert.Throws<ApplicationException>(() => again.Set("plain", new Unmarked()));
        }

        [Theory]
        [InlineData(ManagerType.MANAGER_TYPE_XML)]
        [InlineData(ManagerType.MANAGER_TYPE_INI)]
        [InlineData(ManagerType.MANAGER_TYPE_REGISTRY)]
        public void CategoriesAndPrefixes_Filter(ManagerType type)
        {
            // Uses Open so the INI case gets its directory.
            var keeper = Open(type);
            keeper.SetEntry("ui.color", "look", "blue");
            keeper.SetEntry("ui.size", "look", "3");
            keeper.SetEntry("ui.lang", "text", "en");
            keeper.SetEntry("net.port", "80");

            var again = Open(type);
            Assert.Equal("blue", again.GetEntry("ui.color", "look").Value);
            Assert.Null(again.GetEntry("ui.color", "text"));
            // With no category filter, all four entries across both categories and none are
            // returned.
            Assert.Equal(4, again.GetAllEntries().Count);
            // Sorted first because the stores do not promise an order.
            Assert.Equal(new[] { "ui.color", "ui.size" }, again.GetAllEntries("look").Select(e => e.Key).OrderBy(k => k));
            // The "ui." prefix matches across categories; adding "text" narrows it to one entry.
            Assert.Equal(3, again.GetEntriesThatStartWith("ui.").Count);
            Assert.Equal("ui.lang", again.GetEntriesThatStartWith("ui.", "text").Single().Key);
        }

        [Theory]
        [InlineData(ManagerType.MANAGER_TYPE_XML)]
        [InlineData(ManagerType.MANAGER_TYPE_INI)]
        [InlineData(ManagerType.MANAGER_TYPE_REGISTRY)]
        public void RemoveAndClear(ManagerType type)
        {
            var keeper = Open(type);
            foreach (var key in new[] { "a", "b", "c", "d", "e" })
            {
                keeper.SetEntry(key, key.ToUpper());
            }
            Assert.True(keeper.RemoveEntry("a"));
            // A second removal of the same key reports false.
            Assert.False(keeper.RemoveEntry("a"));
            Assert.True(keeper.RemoveEntry(keeper.GetEntry("b")));
            ISettingEntry entry = keeper.GetEntry("c");
            Assert.True(keeper.RemoveEntry(entry));

            var again = Open(type);
            // The reopened store shows only d and e, so removals by key and by entry object were
            // persisted.
            Assert.Equal(new[] { "d", "e" }, again.GetAllEntries().Select(e => e.Key).OrderBy(k => k));
            Assert.True(again.ClearAllEntries());
            Assert.Empty(Open(type).GetAllEntries());
        }

        [Theory]
        [InlineData(ManagerType.MANAGER_TYPE_XML)]
        [InlineData(ManagerType.MANAGER_TYPE_REGISTRY)]
        public void StoreManagementByAppName_DropsOldValues(ManagerType type)
        {
            new SettingsKeeper(type, app).SetEntry("a", "1");
            // Removing the store by application name drops values written earlier.
            Assert.True(SettingsKeeper.RemoveSettingsFile(type, app));
            Assert.Empty(new SettingsKeeper(type, app).GetAllEntries());

            new SettingsKeeper(type, app).SetEntry("b", "2");
            // With false, CreateNewSettingsFile keeps existing values; with true it starts empty.
            Assert.True(SettingsKeeper.CreateNewSettingsFile(type, app, false));
            Assert.Equal("2", new SettingsKeeper(type, app).GetValue("b", ""));
            Assert.True(SettingsKeeper.CreateNewSettingsFile(type, app, true));
            Assert.Empty(new SettingsKeeper(type, app).GetAllEntries());
        }

        [Fact]
        public void UnsupportedStores_Throw()
        {
            // The Access store is not supported, INI needs a directory, and the registry store
            // cannot take one.
            Assert.Throws<NotImplementedException>(() => new SettingsKeeper(ManagerType.MANAGER_TYPE_MSACCESS, app));
            Assert.Throws<NotImplementedException>(() => new SettingsKeeper(ManagerType.MANAGER_TYPE_INI, app));
            Assert.Throws<NotImplementedException>(() => new SettingsKeeper(ManagerType.MANAGER_TYPE_REGISTRY, app, dir));
        }
    }
}

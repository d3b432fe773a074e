using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Daltarix.Core.Settings.Managers;
using Newtonsoft.Json.Linq;
using xrLauncher.Options;
using Xunit;

namespace xrLauncher.Tests
{
    /// <summary>
    /// Maps the launcher's options from the settings.json in the test output, as MainWindow's
    /// OptionsManager.Initialize does. Initialize maps the option classes of its calling assembly
    /// only, which here would be the tests', so the sections go into its map directly. Each test
    /// gets its own game directory.
    /// </summary>
    public sealed class LauncherFixture
    {
        public LauncherFixture()
        {
            var map = (Dictionary<Type, object>)typeof(OptionsManager).GetField("Map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var settingsPath = Path.Combine(Path.GetDirectoryName(typeof(OptionsManager).Assembly.Location), OptionsManager.SettingsFileName);
            var settings = JObject.Parse(File.ReadAllText(settingsPath));
            map[typeof(ApplicationOptions)] = settings["Application"].ToObject<ApplicationOptions>();
            map[typeof(GameOptions)] = settings["Game"].ToObject<GameOptions>();
        }

        public static string NewGameDirectory()
        {
            var gameDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(gameDirectory);
            OptionsManager.GetOptions<ApplicationOptions>().GameDirectory = gameDirectory;
            return gameDirectory;
        }
    }

    [CollectionDefinition(nameof(LauncherFixture))]
    public class LauncherCollection : ICollectionFixture<LauncherFixture>
    {
    }
}

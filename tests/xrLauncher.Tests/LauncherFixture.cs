using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Daltarix.Core.Helpers;
using Daltarix.Core.Settings.Managers;
using Newtonsoft.Json.Linq;
using xrLauncher.Options;
using xrLauncher.Properties;
using Xunit;

namespace xrLauncher.Tests
{
    /// <summary>
    /// Maps the launcher's options from the settings.json in the test output, as MainWindow's
    /// OptionsManager.Initialize does. Initialize maps the option classes of its calling assembly
    /// only, which here would be the tests', so the sections go into its map directly. Starts the
    /// cloud stand-in, points BaseCloudUrl at it, and runs from the output folder, where the
    /// launcher finds 3rd-party/7za.exe. Each test gets its own game directory.
    /// </summary>
    public sealed class LauncherFixture : IDisposable
    {
        public static readonly string SettingsPath = Path.Combine(Path.GetDirectoryName(typeof(OptionsManager).Assembly.Location), OptionsManager.SettingsFileName);
        public readonly string CloudFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly HttpListener _cloud;

        public LauncherFixture()
        {
            _cloud = CloudServer.Program.Start(18092, CloudFolder);
            Settings.Default.BaseCloudUrl = "http://127.0.0.1:18092/";
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            var map = (Dictionary<Type, object>)typeof(OptionsManager).GetField("Map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var settings = JObject.Parse(File.ReadAllText(SettingsPath));
            map[typeof(ApplicationOptions)] = settings["Application"].ToObject<ApplicationOptions>();
            map[typeof(GameOptions)] = settings["Game"].ToObject<GameOptions>();
        }

        public void Dispose()
        {
            _cloud.Stop();
        }

        public string Publish(string share, string name, string sourceFolder)
        {
            var archive = Path.Combine(CloudFolder, share, name);
            var process = Process.Start(new ProcessStartInfo("7zz", $"a -bd \"{archive}\" .") { WorkingDirectory = sourceFolder, UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return FileHelper.GetFileSha512Hash(archive);
        }

        public static string NewGameDirectory()
        {
            var gameDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(gameDirectory);
            OptionsManager.GetOptions<ApplicationOptions>().GameDirectory = gameDirectory;
            return gameDirectory;
        }

        /// <summary>
        /// Waits for what the engine stand-in at that path recorded: its working directory, then its arguments.
        /// </summary>
        public static string[] ReadEngineLog(string engine)
        {
            var log = Path.Combine(Path.GetDirectoryName(engine), "xrEngine.log");
            for (var i = 0; i < 100 && !File.Exists(log); i++)
            {
                Thread.Sleep(100);
            }

            Thread.Sleep(100);
            return File.ReadAllLines(log);
        }
    }

    [CollectionDefinition(nameof(LauncherFixture))]
    public class LauncherCollection : ICollectionFixture<LauncherFixture>
    {
    }
}

/*
 * Exercises the launcher's update path against the cloud server that LauncherFixture runs.
 * LauncherUpdateHelper compares the launcher hash in the options with the newest launcher zip and
 * starts the updater. GameUpdateHelper reports a full game or an update archive. DownloadHelper
 * fetches, unpacks and records a game archive. Because options and events are static, each test
 * removes its handler in a finally, and the shared collection runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Daltarix.Core.Helpers;
using Daltarix.Core.Settings.Managers;
using Daltarix.xrMIVIZA.Domain.Transfer;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using xrLauncher.Constants;
using xrLauncher.Infrastructure;
using xrLauncher.Options;
using Xunit;
using Version = xrLauncher.Models.Version;

namespace xrLauncher.Tests
{
    [Collection(nameof(LauncherFixture))]
    public class UpdateTests
    {
        private readonly LauncherFixture _fixture;

        public UpdateTests(LauncherFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Makes a temp folder holding a copy of the test output's xrEngine.exe at each relative
        /// path given. The folder is created only through those copies, so with no paths it does
        /// not exist.
        /// </summary>
        private static string NewFolder(params string[] files)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (var file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
                File.Copy("xrEngine.exe", Path.Combine(folder, file));
            }

            return folder;
        }

        [Fact]
        public async Task LauncherUpdateHelperReportsAnotherLauncherHashAndRunsTheUpdaterForIt()
        {
            var archive = Path.Combine(_fixture.CloudFolder, CloudServer.Program.LauncherShare, "launcher.zip");
            // A new GUID as the content gives this archive a hash no earlier run shares. It is the
            // only zip the launcher share holds here, so it is what the server reports as latest.
            File.WriteAllText(archive, Guid.NewGuid().ToString());
            var hash = FileHelper.GetFileSha512Hash(archive);
            var reported = new List<Version>();
            // The delegate is kept in a variable so that exactly this handler can be removed
            // afterwards.
            LauncherUpdateHelper.UpdateAvailable handler = reported.Add;
            LauncherUpdateHelper.OnUpdateAvailable += handler;
            try
            {
                OptionsManager.GetOptions<ApplicationOptions>().LauncherHash = hash;
                // A stored hash equal to the cloud's means no update, so nothing is reported.
                await LauncherUpdateHelper.CheckUpdates();
                Assert.Empty(reported);

                OptionsManager.GetOptions<ApplicationOptions>().LauncherHash = "older";
                // Any other stored hash gets exactly one report, carrying the cloud archive's
                // hash.
                await LauncherUpdateHelper.CheckUpdates();
                Assert.Equal(hash, Assert.Single(reported).Hash);
            }
            finally
            {
                LauncherUpdateHelper.OnUpdateAvailable -= handler;
            }

            var install = NewFolder(Path.Combine(ApplicationConstants.UpdaterInstallationRelativePath, ApplicationConstants.UpdaterProcessName));
            // The updater is looked up under the install folder named by this HKCU registry value,
            // so the test points it at the folder just built.
            using (var key = Registry.CurrentUser.CreateSubKey(ApplicationConstants.RegistrySubKey))
            {
                key.SetValue(ApplicationConstants.RegistryInstallationPathKey, install);
            }

            LauncherUpdateHelper.RunUpdater(hash);

            var updater = Path.Combine(install, ApplicationConstants.UpdaterInstallationRelativePath, ApplicationConstants.UpdaterProcessName);
            // Skip(1) drops the working-directory line; the updater receives the mode "default"
            // and the hash to fetch.
            Assert.Equal(new[] { "default", hash }, LauncherFixture.ReadEngineLog(updater).Skip(1));
        }

        [Fact]
        public async Task GameUpdateHelperReportsTheGameThenItsUpdatesUntilTheClientIsInstalled()
        {
            var gameDirectory = LauncherFixture.NewGameDirectory();
            var gameOptions = OptionsManager.GetOptions<GameOptions>();
            // The game archive holds only the client executable and the update holds only the
            // dedicated one. The download test also publishes into the game share, and the server
            // picks the newest archive by write time, so each test publishes just before it
            // checks.
            var gameHash = _fixture.Publish(CloudServer.Program.GameShare, "game.7z", NewFolder("bin/xrEngine.exe"));
            var updateHash = _fixture.Publish(CloudServer.Program.GameUpdatesShare, "update.7z", NewFolder("bin/dedicated/xrEngine.exe"));
            var reported = new List<(GameUpdateInfoDto Info, bool IsInitial)>();
            GameUpdateHelper.GameUpdateAvailable handler = (info, isInitial) => reported.Add((info, isInitial));
            GameUpdateHelper.OnGameUpdateAvailable += handler;
            try
            {
                // Four checks vary the stored GameHash and whether the client executable exists.
                // Across them exactly two reports arrive, as asserted below: the full game with
                // isInitial true, then the update with false.
                gameOptions.GameHash = string.Empty;
                await GameUpdateHelper.CheckUpdates();
                gameOptions.GameHash = "older";
                await GameUpdateHelper.CheckUpdates();
                gameOptions.GameHash = updateHash;
                await GameUpdateHelper.CheckUpdates();
                gameOptions.GameHash = string.Empty;
                Directory.CreateDirectory(Path.Combine(gameDirectory, "bin"));
                File.Copy("xrEngine.exe", Path.Combine(gameDirectory, "bin", "xrEngine.exe"));
                await GameUpdateHelper.CheckUpdates();
            }
            finally
            {
                GameUpdateHelper.OnGameUpdateAvailable -= handler;
            }

            Assert.Equal(2, reported.Count);
            Assert.Equal((gameHash, true), (reported[0].Info.ArchiveHash, reported[0].IsInitial));
            // The server builds this URL from the request's authority, the /files/ prefix, the
            // share and the escaped file name.
            Assert.EndsWith("/files/game/game.7z", reported[0].Info.ArchiveDownloadUrl);
            Assert.Equal((updateHash, false), (reported[1].Info.ArchiveHash, reported[1].IsInitial));
        }

        [Fact]
        public async Task DownloadHelperDownloadsUnpacksAndRecordsTheGameButNotAFailedDownload()
        {
            var gameDirectory = LauncherFixture.NewGameDirectory();
            // The hash is cleared and the game directory holds no client, so the check that
            // follows reports the archive just published.
            OptionsManager.GetOptions<GameOptions>().GameHash = string.Empty;
            var hash = _fixture.Publish(CloudServer.Program.GameShare, "full.7z", NewFolder("bin/xrEngine.exe"));
            GameUpdateInfoDto available = null;
            GameUpdateHelper.GameUpdateAvailable handler = (info, isInitial) => available = info;
            GameUpdateHelper.OnGameUpdateAvailable += handler;
            await GameUpdateHelper.CheckUpdates();
            GameUpdateHelper.OnGameUpdateAvailable -= handler;
            var completed = new ManualResetEventSlim();
            DownloadHelper.OnDownloadCompleted onComplete = completed.Set;
            DownloadHelper.OnDownloadComplete += onComplete;
            try
            {
                // The appended suffix makes the server answer 404. No completion may arrive within
                // three seconds, and the stored GameHash must stay empty, so a failed download
                // records nothing.
                DownloadHelper.DownloadFile(new GameUpdateInfoDto { ArchiveHash = "missing", ArchiveDownloadUrl = available.ArchiveDownloadUrl + ".missing" });
                Assert.False(completed.Wait(TimeSpan.FromSeconds(3)));
                Assert.Equal(string.Empty, OptionsManager.GetOptions<GameOptions>().GameHash);

                DownloadHelper.DownloadFile(available);
                Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                DownloadHelper.OnDownloadComplete -= onComplete;
            }

            // After a good download the client executable is unpacked into the game directory, no
            // Temp folder is left there, and the new hash has been saved to the settings file on
            // disk, not just in memory.
            Assert.True(GameHelper.IsClientStartupFileExist());
            Assert.False(Directory.Exists(Path.Combine(gameDirectory, "Temp")));
            Assert.Equal(hash, (string)JObject.Parse(File.ReadAllText(LauncherFixture.SettingsPath))["Game"]["GameHash"]);
        }
    }
}

/*
 * Runs the launcher updater's entry point in-process against a cloud server on port 18091 and
 * checks its console output and effects. CloudFixture starts that server once for the class. Each
 * test's constructor makes a fresh install folder, writes a settings file with an old LauncherHash
 * into its application folder, and points the HKCU registry value at it. RunMain swaps Console.Out
 * and Console.In around the entry point, so output can be read and a console read ends at once
 * instead of waiting. The tests cover argument checks, installing a downloaded zip, rejecting one
 * whose hash differs, and the dev-mode upload.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using Daltarix.Core.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using xrLauncherUpdater.Infrastructure;
using Xunit;

namespace xrLauncherUpdater.Tests
{
    /// <summary>
    /// The cloud stand-in on the port that this project's App.config names.
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        /// <summary>
        /// A new temp folder for each fixture; Start creates the share subfolders in it.
        /// </summary>
        public readonly string DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly HttpListener _listener;

        public CloudFixture()
        {
            _listener = CloudServer.Program.Start(18091, DataFolder);
        }

        public string LauncherShare => Path.Combine(DataFolder, CloudServer.Program.LauncherShare);

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    public class ProgramTests : IClassFixture<CloudFixture>
    {
        private readonly CloudFixture _cloud;
        private readonly string _applicationFolder;

        public ProgramTests(CloudFixture cloud)
        {
            _cloud = cloud;
            var installFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            _applicationFolder = Path.Combine(installFolder, Constants.ApplicationInstallationRelativePath);
            Directory.CreateDirectory(_applicationFolder);
            // GameDirectory is set so the install test can check that the updater keeps settings
            // other than LauncherHash.
            File.WriteAllText(SettingsPath, "{\"Application\":{\"GameDirectory\":\"game\",\"LauncherHash\":\"old\"}}");
            using (var key = Registry.CurrentUser.CreateSubKey(Constants.RegistrySubKey))
            {
                key.SetValue(Constants.RegistryInstallationPathKey, installFolder);
            }
        }

        private string SettingsPath => Path.Combine(_applicationFolder, Constants.SettingsFileName);

        private static string RunMain(params string[] args)
        {
            var output = new StringWriter();
            var previousOut = Console.Out;
            var previousIn = Console.In;
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Empty));
            try
            {
                // The args array is wrapped in an object array so that it reaches Main as its
                // single string[] parameter rather than being spread as separate arguments.
                typeof(Constants).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(previousOut);
                Console.SetIn(previousIn);
            }

            return output.ToString();
        }

        private string PublishArchive(string name)
        {
            var source = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "xrLauncher.dll"), "new launcher");
            // The hash is not known until the zip exists, so it is built under a temporary name
            // and then renamed. With no name given, it becomes "<its own hash>.zip", the name the
            // server's /api/launcher/version looks up by hash.
            var archive = Path.Combine(_cloud.LauncherShare, "upload.tmp");
            ZipFile.CreateFromDirectory(source, archive);
            var hash = FileHelper.GetFileSha512Hash(archive);
            File.Move(archive, Path.Combine(_cloud.LauncherShare, (name ?? hash) + ".zip"));
            return hash;
        }

        [Fact]
        public void MainChecksArgumentsCountAndWorkMode()
        {
            // Zero or three arguments are rejected. So are an unknown mode, a number and None,
            // while DEFAULT in capitals is accepted below, so the mode match ignores case.
            Assert.Equal("Wrong arguments count number.", RunMain().Trim());
            Assert.Equal("Wrong arguments count number.", RunMain("default", "a", "b").Trim());
            Assert.Equal("Wrong work mode.", RunMain("upload", "1.0.0").Trim());
            Assert.Equal("Wrong work mode.", RunMain("5", "1.0.0").Trim());
            Assert.Equal("Wrong work mode.", RunMain("None", "1.0.0").Trim());

            // No zip is named "unknown", so the server answers 404 and the updater prints that
            // error.
            var output = RunMain("DEFAULT", "unknown");
            Assert.Contains("Downloading for update \"unknown\" started...", output);
            Assert.Contains("(404) Not Found", output);
        }

        [Fact]
        public void DefaultModeInstallsTheUpdateRecordsItsHashAndStartsTheLauncher()
        {
            var launcher = Path.Combine(_applicationFolder, Constants.ProcessName);
            // The launcher is written as a shell script that creates started.txt beside itself,
            // and chmod makes it executable, so this test needs a Unix-like system.
            File.WriteAllText(launcher, "#!/bin/sh\necho started > \"$(dirname \"$0\")/started.txt\"\n");
            Process.Start("chmod", $"+x \"{launcher}\"").WaitForExit();
            var hash = PublishArchive(null);

            var output = RunMain("default", hash);

            // The updater reports the download size in MB.
            Assert.Contains(" MB.", output);
            Assert.Contains("Update downloaded and unpacked successfully.", output);
            Assert.Equal("new launcher", File.ReadAllText(Path.Combine(_applicationFolder, "xrLauncher.dll")));
            var settings = JObject.Parse(File.ReadAllText(SettingsPath));
            Assert.Equal(hash, (string)settings["Application"]["LauncherHash"]);
            Assert.Equal("game", (string)settings["Application"]["GameDirectory"]);
            var started = Path.Combine(_applicationFolder, "started.txt");
            // Polls for up to about ten seconds for the started launcher to write its file.
            for (var i = 0; i < 100 && !File.Exists(started); i++)
            {
                Thread.Sleep(100);
            }

            Assert.True(File.Exists(started));
        }

        [Fact]
        public void DefaultModeRejectsADownloadThatDoesNotMatchItsHash()
        {
            var wrongHash = new string('0', 128);
            // A hash-shaped name under which the archive is filed, though the archive's real hash
            // differs, so the updater's check must fail.
            PublishArchive(wrongHash);
            // The temp folder's zips are listed first, so that afterwards the test can show the
            // rejected download left no zip behind.
            var tempArchives = Directory.GetFiles(Path.GetTempPath(), "*.zip");

            var output = RunMain("default", wrongHash);

            Assert.Contains($"Downloaded update \"{wrongHash}\" does not match its hash.", output);
            Assert.DoesNotContain("Update downloaded and unpacked successfully.", output);
            Assert.Equal(tempArchives, Directory.GetFiles(Path.GetTempPath(), "*.zip"));
            Assert.False(File.Exists(Path.Combine(_applicationFolder, "xrLauncher.dll")));
            Assert.Equal("old", (string)JObject.Parse(File.ReadAllText(SettingsPath))["Application"]["LauncherHash"]);
        }

        [Fact]
        public void DevModeUploadsTheZippedLauncherFolderNamedByItsHashWithMetadata()
        {
            var launcherFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(launcherFolder);
            File.WriteAllText(Path.Combine(launcherFolder, Constants.ProcessName), "release");
            var settings = new JObject
            {
                ["Application"] = new JObject
                {
                    ["LauncherFolder"] = launcherFolder,
                    ["AzureConnectionString"] = "DefaultEndpointsProtocol=http;AccountName=xrlauncher;AccountKey=c3RhbmQtaW4ta2V5;FileEndpoint=http://127.0.0.1:18091/files",
                    ["AzureFolder"] = CloudServer.Program.LauncherShare
                }
            };
            // Dev mode reads its settings from the file beside the updater assembly, not from the
            // install folder. The connection string's FileEndpoint sends the file-service calls to
            // the server's /files/ path, into the launcher share.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(typeof(Constants).Assembly.Location), Constants.SettingsFileName), settings.ToString());

            Assert.DoesNotContain("Exception", RunMain("dev", "1.0.1"));

            // PublishArchive writes no metadata file, so the only one in the share comes from this
            // upload.
            var metadata = Directory.GetFiles(_cloud.LauncherShare, "*" + CloudServer.Program.MetadataSuffix).Single();
            var archive = metadata.Substring(0, metadata.Length - CloudServer.Program.MetadataSuffix.Length);
            var hash = FileHelper.GetFileSha512Hash(archive);
            Assert.Equal(hash + ".zip", Path.GetFileName(archive));
            // The version comes from the command-line argument, and the stored hash matches the
            // uploaded zip's own hash, which is also its file name.
            Assert.True(JToken.DeepEquals(new JObject { ["version"] = "1.0.1", ["hash"] = hash }, JObject.Parse(File.ReadAllText(metadata))));
            using (var zip = ZipFile.OpenRead(archive))
            {
                // The zip holds the single launcher file at its root, with no folder above it.
                Assert.Equal(Constants.ProcessName, zip.Entries.Single().FullName);
            }
        }
    }
}

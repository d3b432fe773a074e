/*
 * Fetches a launcher update archive by its hash, verifies it and installs it over the launcher
 * found through the per-user registry. DownloadUpdate saves the archive to a temp .zip and checks
 * its SHA-512. UnpackUpdate extracts it to a temp folder and copies the files into the
 * installation's Application folder. UpdateHashVersion then records the hash in that folder's
 * settings.json. The calls are meant to run in that order, with the path returned by
 * DownloadUpdate passed to UnpackUpdate. The installation folder is read from the registry on each
 * call rather than cached.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ByteSizeLib;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace xrLauncherUpdater.Infrastructure
{
	public static class DownloadManager
	{
		public static async Task<string> DownloadUpdate(string hash)
		{
			// Builds the download address from the base API URL and the hash, e.g.
			// "{base}launcher/version?hash=abc"; the base is the CloudBaseApiUrl appSetting, if set.
			var url = string.Format(
				Constants.CloudDownloadUpdateFormat, 
				ConfigurationManager.AppSettings[nameof(Constants.CloudBaseApiUrl)] ?? Constants.CloudBaseApiUrl, 
				hash);
			// A temp .zip path that does not exist yet; the download creates the file.
			var tempFilename = GetTempFileName();
			Console.WriteLine("Downloading for update \"" + hash + "\" started...");
			using (var client = new WebClient())
			{
				client.DownloadProgressChanged += OnDownloadProgressChanged;
				await client.DownloadFileTaskAsync(new Uri(url), tempFilename);
				Console.WriteLine("Download completed.");
				// Both sides are hex and compared ignoring case; on a mismatch the file is deleted
				// so no unverified archive reaches unpacking.
				if (!string.Equals(ComputeHash(tempFilename), hash, StringComparison.OrdinalIgnoreCase))
				{
					File.Delete(tempFilename);
					throw new InvalidDataException("Downloaded update \"" + hash + "\" does not match its hash.");
				}
                return tempFilename;
            }
        }

        public static void UnpackUpdate(string archivePath)
        {
            // A missing archive is treated as nothing to install.
            if (!File.Exists(archivePath))
            {
                return;
            }

            var tempFolder = GetTempDirectory();
            using (var archive = ZipFile.OpenRead(archivePath))
            {
                archive.ExtractToDirectory(tempFolder);
            }

            // A running launcher stops the install before any file is copied, and the archive is
            // kept.
            if (CheckIfLauncherProcessExists())
            {
                return;
            }

            var installationFolder = GetLauncherInstallationFolder();
            if (string.IsNullOrEmpty(installationFolder))
            {
                return;
            }

            var appDirectory = Path.Combine(installationFolder, Constants.ApplicationInstallationRelativePath);
            CopyFiles(tempFolder, appDirectory);

            // The archive is removed only after the copy has finished.
            File.Delete(archivePath);
        }

        public static void UpdateHashVersion(string hash)
        {
            // If the registry gives an empty installation folder, this becomes a path relative to
            // the current directory.
            var settingsFile = Path.Combine(
                GetLauncherInstallationFolder(), 
                Constants.ApplicationInstallationRelativePath,
                Constants.SettingsFileName);
            if (!File.Exists(settingsFile))
            {
                return;
            }

            var json = JObject.Parse(File.ReadAllText(settingsFile));
            // Only an existing Application object gets LauncherHash, but the file is rewritten
            // either way as indented JSON.
            if (json["Application"] is JObject appSettings)
            {
                appSettings["LauncherHash"] = hash;
            }

            File.WriteAllText(settingsFile, json.ToString(Formatting.Indented));
        }

        private static string GetTempFileName()
        {
            // GetTempFileName creates an empty file; deleting it frees the unique name, which then
            // gets a .zip extension, e.g. tmpA1.tmp becomes tmpA1.zip.
            var tempFile = Path.GetTempFileName();
            File.Delete(tempFile);
            return Path.ChangeExtension(tempFile, Constants.ArchiveExtension);
        }

        private static string ComputeHash(string filePath)
        {
            using (var hashAlgorithm = new SHA512Managed())
            using (var fileStream = File.OpenRead(filePath))
            {
                // BitConverter gives dash-separated uppercase hex, e.g. "AB-CD", which becomes
                // "abcd"; SHA-512 yields 128 characters, the same format PackManager uploads
                // under.
                var hash = BitConverter.ToString(hashAlgorithm.ComputeHash(fileStream));
                return hash.Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        /// <summary>
        /// Derives a folder path from a unique temp file name, removes anything already there and
        /// creates it empty.
        /// </summary>
        private static string GetTempDirectory()
        {
            var tempFile = Path.GetTempFileName();
            File.Delete(tempFile);
            var tempFolder = Path.ChangeExtension(tempFile, string.Empty);
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }

            Directory.CreateDirectory(tempFolder);

            return tempFolder;
        }

        private static string GetLauncherInstallationFolder()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(Constants.RegistrySubKey))
            {
                // A missing key or value yields an empty string rather than null.
                return key?.GetValue(Constants.RegistryInstallationPathKey)?.ToString() ?? string.Empty;
            }
        }

        private static void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Console.WriteLine($"{ByteSize.FromBytes(e.BytesReceived).MegaBytes} MB.");
        }

        private static bool CheckIfLauncherProcessExists()
        {
            // The name is matched without ".exe", as GetProcessesByName expects.
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Constants.ProcessName)).Any();
        }

        private static void CopyFiles(string sourceFolder, string destinationFolder)
        {
            // Only files directly in the source folder are copied, overwriting same-named files;
            // the whole source tree is deleted afterwards.
            Directory.GetFiles(sourceFolder)
                .ToList()
                .ForEach(
                    filePath =>
            {
                var fileName = Path.GetFileName(filePath);
                File.Copy(filePath, Path.Combine(destinationFolder, fileName), true);
            });
            Directory.Delete(sourceFolder, true);
        }
    }
}

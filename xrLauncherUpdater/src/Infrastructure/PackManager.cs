/*
 * Packs the local launcher build folder into a zip, hashes it with SHA-512 and uploads it to the
 * root of an Azure file share. The file is stored under the hash as its name and tagged with
 * version and hash metadata. Paths and credentials come from SettingsHelper, so Load must run
 * first. The stored name and hash format match what DownloadManager requests and checks.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.File;

namespace xrLauncherUpdater.Infrastructure
{
    public static class PackManager
    {
        public static void UploadUpdate(string version)
        {
            var archivePath = CreateArchive(version);
            if (string.IsNullOrEmpty(archivePath))
            {
                throw new Exception("Please, specify launcher's Release bin folder in the settings.json file.");
            }

            var hash = ComputeHash(archivePath);
            UploadFile(archivePath, version, hash);
        }

        private static string CreateArchive(string version)
        {
            var settings = SettingsHelper.GetOptions<Domain.ApplicationOptions>();
            var launcherFolder = settings.LauncherFolder;
            if (!Directory.Exists(launcherFolder))
            {
                throw new DirectoryNotFoundException();
            }

            // E.g. version "1.2" gives "1.2.zip" in the temp folder; an older file of that name is
            // removed because CreateFromDirectory does not overwrite.
            var filename = string.Format(Constants.ArchiveNameFormat, version);
            var archiveName = Path.Combine(Path.GetTempPath(), filename);
            if (File.Exists(archiveName))
            {
                File.Delete(archiveName);
            }

            // Only the folder's contents are zipped, without the folder itself as a top-level
            // entry.
            ZipFile.CreateFromDirectory(launcherFolder, archiveName);

            return archiveName;
        }

        private static string ComputeHash(string archivePath)
        {
            using (var hashAlgorithm = new SHA512Managed())
            {
                using (var fileStream = File.OpenRead(archivePath))
                {
                    var hash = BitConverter.ToString(hashAlgorithm.ComputeHash(fileStream));
                    return hash.Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }

        private static void UploadFile(string archivePath, string version, string hash)
        {
            var settings = SettingsHelper.GetOptions<Domain.ApplicationOptions>();
            var storageAccount = CloudStorageAccount.Parse(settings.AzureConnectionString);
            var fileClient = storageAccount.CreateCloudFileClient();
            var shareReference = fileClient.GetShareReference(settings.AzureFolder);
            var rootDirectoryReference = shareReference.GetRootDirectoryReference();

            // Stored as "<hash>.zip", so clients fetch by hash rather than by version.
            var filename = string.Format(Constants.ArchiveNameFormat, hash);
            var file = rootDirectoryReference.GetFileReference(filename);
            file.UploadFromFile(archivePath);
            // Metadata added after the upload is only saved to the share by SetMetadata.
            file.Metadata.Add(Constants.VersionMetaKey, version);
            file.Metadata.Add(Constants.HashMetaKey, hash);
            file.SetMetadata();
        }
    }
}

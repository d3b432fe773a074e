/*
 * Downloads a game archive into a Temp folder under the game directory, then unpacks it there,
 * records its hash in the game options and removes the Temp folder. The download is started as an
 * asynchronous WebClient download from a new thread. Its progress and completion events are raised
 * on a background thread, so subscribers must marshal to their own thread. Unpacking runs only for
 * a download that finished without error or cancellation.
 */
using Daltarix.Core.Settings.Managers;
using Daltarix.xrMIVIZA.Domain.Transfer;
using System.IO;
using System.Net;
using System.Threading;
using xrLauncher.Options;

namespace xrLauncher.Infrastructure
{
	public static class DownloadHelper
	{
		private const string TempFolderName = "Temp";

		public delegate void OnDownloadUpdate(DownloadProgressChangedEventArgs args);
		public static event OnDownloadUpdate OnDownloadUpdateProgress;

		public delegate void OnDownloadCompleted();

		public static event OnDownloadCompleted OnDownloadComplete;

		public static void DownloadFile(GameUpdateInfoDto info)
		{
			var archiveName = string.Format(Constants.FileManagerConstants.ArchiveFileFormat, info.ArchiveHash);
			var tempFolder = GetTempFolder();

			var fileFullName = Path.Combine(tempFolder, archiveName);

			var thread = new Thread(() =>
			{
				var webClient = new WebClient();
				webClient.DownloadProgressChanged += (sender, args) => { OnDownloadUpdateProgress?.Invoke(args); };
				webClient.DownloadFileCompleted += (sender, args) =>
				{
					webClient.Dispose();
					if (args.Error == null && !args.Cancelled)
					{
						UnpackGame(fileFullName);
					}
				};
				webClient.DownloadFileAsync(new System.Uri(info.ArchiveDownloadUrl), fileFullName);
			});
			
			thread.Start();
		}

		private static void UnpackGame(string archiveFilePath)
		{
			var appOptions = OptionsManager.GetOptions<ApplicationOptions>();

			var gameDirectory = appOptions.GameDirectory;
			// The hash saved is the archive file name without its last extension.
			var gameHash = Path.GetFileNameWithoutExtension(archiveFilePath);

			SevenZipManager.UnpackFiles(archiveFilePath, gameDirectory);

			var gameOptions = OptionsManager.GetOptions<GameOptions>();
			gameOptions.GameHash = gameHash;
			OptionsManager.UpdateOptions("Game", gameOptions);
			OptionsManager.Save();

			// Deletes the whole Temp folder, including the archive and anything else left in it.
			Directory.Delete(GetTempFolder(), true);

			OnDownloadComplete?.Invoke();
        }

        private static string GetTempFolder()
		{
			var appOptions = OptionsManager.GetOptions<ApplicationOptions>();

			var tempFolder = Path.Combine(appOptions.GameDirectory, TempFolderName);
			if (!Directory.Exists(tempFolder))
			{
				Directory.CreateDirectory(tempFolder);
			}

			return tempFolder;
		}
	}
}

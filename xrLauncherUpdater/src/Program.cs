/*
 * Entry point that takes a mode and one value. Dev packs and uploads a build under the given
 * version; default downloads, installs and starts the update with the given hash. Errors from
 * either path are printed, and the console then waits for input before exiting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using xrLauncherUpdater.Infrastructure;

namespace xrLauncherUpdater
{
    internal class Program
    {
        private const int ArgsCount = 2;

        /// <summary>
        /// Both handlers share one signature so Main can dispatch on the parsed mode.
        /// </summary>
        private static readonly Dictionary<WorkMode, Func<string, Task>> Map =
            new Dictionary<WorkMode, Func<string, Task>>
            {
                [WorkMode.Dev] = UploadUpdate,
                [WorkMode.Default] = DownloadUpdate,
            };

        private static async Task Main(string[] args)
        {
            if (args.Length != ArgsCount)
            {
                Console.WriteLine("Wrong arguments count number.");
                return;
            }

            var mode = GetMode(args[0]);
            if (mode == WorkMode.None)
            {
                Console.WriteLine("Wrong work mode.");
                return;
            }

            var func = Map[mode];
            try
            {
                await func(args[1]);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            // Reached after success or a caught error, but not after the argument checks return
            // early.
            Console.Read();
        }

        private static Task UploadUpdate(string version)
        {
            SettingsHelper.Load();
            PackManager.UploadUpdate(version);
            // The upload runs synchronously; the completed task only fits the dispatch signature.
            return Task.CompletedTask;
        }

        private static async Task DownloadUpdate(string hash)
        {
            var installationFilePath = await DownloadManager.DownloadUpdate(hash);
            DownloadManager.UnpackUpdate(installationFilePath);
            DownloadManager.UpdateHashVersion(hash);
            Console.WriteLine("Update downloaded and unpacked successfully.");
            StartLauncher();
        }

        /// <summary>
        /// Parsing ignores case and also accepts numbers, so IsDefined rejects e.g. "7"; "0" parses
        /// to None, which Main refuses.
        /// </summary>
        private static WorkMode GetMode(string mode)
            => Enum.TryParse(mode, true, out WorkMode parsedMode) && Enum.IsDefined(typeof(WorkMode), parsedMode) ? parsedMode : WorkMode.None;

        private static void StartLauncher()
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Constants.RegistrySubKey))
            {
                // Builds InstallPath\Application\xrLauncher.exe, the same folder the update was
                // copied into.
                var launcherPath = System.IO.Path.Combine(key.GetValue(Constants.RegistryInstallationPathKey).ToString(), 
                    Constants.ApplicationInstallationRelativePath, 
                    Constants.ProcessName);
                var process = new System.Diagnostics.Process
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo(launcherPath)
                };
                process.Start();
            }
        }
    }
}

/*
 * Checks the cloud for a newer game build and raises OnGameUpdateAvailable when one applies.
 * CheckUpdates asks for the full-game version document when no game hash is stored and for the
 * update document otherwise, resolves that name against the base URL and fetches the payload
 * through UpdateHelper. CompareVersions then raises nothing if the client startup file exists,
 * raises an initial install if no hash is stored, and raises an update if the stored hash differs
 * from the archive hash.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Daltarix.xrMIVIZA.Domain.Transfer;
using Newtonsoft.Json.Linq;
using xrLauncher.Properties;

namespace xrLauncher.Infrastructure
{
    public static class GameUpdateHelper
    {
        public static event GameUpdateAvailable OnGameUpdateAvailable;

        public static async Task CheckUpdates()
        {
            Settings configurationsStorage = Settings.Default;

            string baseCloudUrlValue = configurationsStorage[Constants.FileManagerConstants.BaseCloudUrl].ToString();
            string gameLatestVersion = configurationsStorage[Constants.FileManagerConstants.GameLatestVersion].ToString();
            string gameUpdateLatestVersion = configurationsStorage[Constants.FileManagerConstants.GameUpdateLatestVersion].ToString();

            string latestVersionInfo = string.IsNullOrEmpty(Daltarix.Core.Settings.Managers.OptionsManager.GetOptions<Options.GameOptions>().GameHash)
                ? gameLatestVersion
                : gameUpdateLatestVersion;

            // The version name is resolved relative to the base URL by URI rules. If the two
            // cannot be combined, the check ends without an event.
            if (!Uri.TryCreate(new Uri(baseCloudUrlValue), latestVersionInfo, out Uri uri))
            {
                return;
            }

            GameUpdateInfoDto latestUpdateInfo = await UpdateHelper.CheckUpdates<GameUpdateInfoDto>(uri);
            if (latestUpdateInfo == null)
            {
                return;
            }

            CompareVersions(latestUpdateInfo);
        }

        private static void CompareVersions(GameUpdateInfoDto updateInfo)
        {
            string gameHash = Daltarix.Core.Settings.Managers.OptionsManager.GetOptions<Options.GameOptions>().GameHash;

            if (GameHelper.IsClientStartupFileExist())
            {
                return;
            }

            if (string.IsNullOrEmpty(gameHash))
            {
                OnGameUpdateAvailable?.Invoke(updateInfo, true);
                return;
            }

            // The hashes are compared exactly and case-sensitively, so any difference counts as an
            // update.
            if (!string.Equals(gameHash, updateInfo.ArchiveHash, StringComparison.Ordinal))
            {
                OnGameUpdateAvailable?.Invoke(updateInfo, false);
            }
        }

        /// <summary>
        /// isInitial is true when no game hash is stored yet, meaning nothing is installed.
        /// </summary>
        public delegate void GameUpdateAvailable(GameUpdateInfoDto updateInfo, bool isInitial);
    }
}

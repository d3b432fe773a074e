/*
 * Checks whether a newer launcher is published and starts the external updater. CheckUpdates
 * fetches the version document named by the launcher-version setting under the base URL, reads its
 * data object as a Version, and raises OnUpdateAvailable when that Hash differs from the stored
 * launcher hash. RunUpdater reads the install folder from the current user's registry, builds the
 * updater path under the Updater subfolder, and starts it with "default" and the quoted hash as
 * arguments.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using xrLauncher.Options;
using xrLauncher.Properties;
using xrLauncher.Models;
using Version = xrLauncher.Models.Version;

namespace xrLauncher.Infrastructure
{
    public static class LauncherUpdateHelper
    {
        public static event UpdateAvailable OnUpdateAvailable;

        public static async Task CheckUpdates()
        {
            Settings configurationsStorage = Settings.Default;

            string baseCloudUrlValue = configurationsStorage[Constants.FileManagerConstants.BaseCloudUrl].ToString();
            string launcherLatestVersion = configurationsStorage[Constants.FileManagerConstants.LauncherLatestVersion].ToString();

            if (!System.Uri.TryCreate(new System.Uri(baseCloudUrlValue), launcherLatestVersion, out System.Uri uri))
            {
                return;
            }
            
            using HttpClient client = new HttpClient();
            using HttpResponseMessage response = await client.GetAsync(uri);

            // A non-success status ends the check with no event and no error.
            if (!response.IsSuccessStatusCode) return;
            
            string responseContent = await response.Content.ReadAsStringAsync();
            Version latestVersion = Parse(responseContent);

            if (latestVersion == null) return;
            
            CompareLatestVersionToCurrent(latestVersion);
        }
        
        public static void RunUpdater(string hash)
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.ApplicationConstants.RegistrySubKey);
            // The path is install folder, then Updater, then the updater executable name.
            string path = System.IO.Path.Combine(key.GetValue(Constants.ApplicationConstants.RegistryInstallationPathKey).ToString(),
                Constants.ApplicationConstants.UpdaterInstallationRelativePath, Constants.ApplicationConstants.UpdaterProcessName);
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = path,
                    Arguments = "default " + QuoteArgument(hash)
                }
            };
            process.Start();
        }

        /// <summary>
        /// Quotes a value for the Windows command-line parsing rules. Backslashes matter only
        /// before a quote or at the end, where they are doubled, and each quote gets one more
        /// escaping backslash. For example, a\"b, with 1 backslash before the quote, becomes
        /// "a\\\"b" because 1*2+1 = 3 backslashes are written. An empty or null value gives an
        /// empty string, leaving only "default " as the arguments.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder("\"");
            // Counts the run of backslashes just read; their output is delayed until it is known
            // what follows them.
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }

                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so that they do not escape the closing quote, so
            // dir\ becomes "dir\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        private static void CompareLatestVersionToCurrent(Version latestVersion)
        {
            // Any difference counts as an update, not only a higher version. A null stored hash
            // differs from any non-null published hash.
            if (!string.Equals(Daltarix.Core.Settings.Managers.OptionsManager.GetOptions<ApplicationOptions>().LauncherHash, latestVersion.Hash, System.StringComparison.InvariantCulture))
            {
                OnUpdateAvailable?.Invoke(latestVersion);
            }
        }

        /// <summary>
        /// Returns null when there is no data key or data is not an object. Malformed JSON makes
        /// JObject.Parse throw instead.
        /// </summary>
        private static Version Parse(string content)
        {
            JObject obj = JObject.Parse(content);

            if (obj.ContainsKey(Constants.FileManagerConstants.DataKey))
            {
                if (obj[Constants.FileManagerConstants.DataKey] is JObject data)
                {
                    return data.ToObject<Version>();
                }
            }

            return null;
        }

        public delegate void UpdateAvailable(Version availableUpdate);
    }
}

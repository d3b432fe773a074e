/*
 * Setting keys used to build update URLs, the JSON property that holds response payloads, and an
 * archive name format.
 */
namespace xrLauncher.Constants
{
    public class FileManagerConstants
    {
        public const string BaseCloudUrl = "BaseCloudUrl";
        public const string LauncherLatestVersion = "LauncherLatestVersion";
        public const string GameUpdateLatestVersion = "GameUpdateLatestVersion";
        public const string GameLatestVersion = "GameLatestVersion";
               
        public const string DataKey = "data";

        /// <summary>
        /// The {0} slot takes the archive name in string.Format, so "game" becomes "game.7z".
        /// </summary>
        public const string ArchiveFileFormat = "{0}.7z";
    }
}

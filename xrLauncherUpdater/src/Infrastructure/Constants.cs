/*
 * Shared names, formats and registry locations used by the packing, downloading and launcher-start
 * code.
 */
namespace xrLauncherUpdater.Infrastructure
{
    public static class Constants
    {
        /// <summary>
        /// Filled with the version for the local archive name and with the hash for the name in the
        /// file share.
        /// </summary>
        public const string ArchiveNameFormat = "{0}.zip";
        public const string ArchiveExtension = "zip";

        public const string VersionMetaKey = "version";
        public const string HashMetaKey = "hash";

        /// <summary>
        /// Default of the CloudBaseApiUrl appSetting in App.config.
        /// </summary>
        public const string CloudBaseApiUrl = "https://launcher-file-manager.example/api/";
        public const string CloudDownloadUpdateFormat = "{0}launcher/version?hash={1}";

        /// <summary>
        /// Its extension is dropped for the running-process check but kept when building the launch
        /// path.
        /// </summary>
        public const string ProcessName = "xrLauncher.exe";
        public const string RegistrySubKey = @"Software\MIVIZA Team";
        public const string RegistryInstallationPathKey = "InstallPath";

        public const string ApplicationInstallationRelativePath = "Application";
        public const string SettingsFileName = "settings.json";
    }
}

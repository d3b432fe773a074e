/*
 * Registry locations and file names the launcher uses to find its install folder and start the
 * updater executable in it.
 */
namespace xrLauncher.Constants
{
    public static class ApplicationConstants
    {
        public const string RegistrySubKey = @"Software\MIVIZA Team";
        public const string RegistryInstallationPathKey = "InstallPath";
        public const string SecretKey = "Key";
        public const string UpdaterProcessName = "xrLauncherUpdater.exe";
        public const string UpdaterInstallationRelativePath = "Updater";
    }
}

/*
 * Settings bound from the Application section: launcher build folder, Azure connection string and
 * share name.
 */
namespace xrLauncherUpdater.Domain
{
    public class ApplicationOptions
    {
        public string LauncherFolder { get; set; }
        public string AzureConnectionString { get; set; }
        public string AzureFolder { get; set; }
    }
}

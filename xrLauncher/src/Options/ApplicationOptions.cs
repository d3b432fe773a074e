/*
 * Options stored in the Application section: game directory, maps path and launcher hash.
 */
using Daltarix.Core.Settings.Infrastructure;

namespace xrLauncher.Options
{
    [DaltarixOption(SectionName = "Application")]
    public class ApplicationOptions
    {
        public string GameDirectory { 
	        get; 
	        set; 
        }
        
        public string MapsPath
        {
	        get;
	        set;
        }

        public string LauncherHash { get; set; }
    }
}

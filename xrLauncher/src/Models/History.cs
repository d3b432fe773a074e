/*
 * Holds a current version string and earlier version strings.
 */
using System.Collections.Generic;

namespace xrLauncher.Models
{
    public class History
    {
        public string CurrentVersion { get; set; }

        public IEnumerable<string> PreviousVersions { get; set; }
    }
}

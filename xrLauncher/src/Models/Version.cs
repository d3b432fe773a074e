/*
 * Pairs a version name with its hash.
 */
namespace xrLauncher.Models
{
    public class Version
    {
        public string Name { get; set; }

        public string Hash { get; set; }
    }
}

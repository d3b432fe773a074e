/*
 * Extracts archives by running the bundled 7za.exe command-line tool and blocking until it exits.
 * The tool is looked up under the current working directory, and a missing tool throws
 * FileNotFoundException before any process starts.
 */
using System.Diagnostics;
using System.IO;

namespace xrLauncher.Infrastructure
{
    public static class SevenZipManager
    {
        private const string SevenZipACliRelativePath = "3rd-party/7za.exe";
        
        public static void UnpackFiles(string archiveFullPath, string outputDirectory)
        {
            string arguments = GetExtractCommandLineArguments(archiveFullPath, outputDirectory);
            string sevenZipPath = Path.Combine(Directory.GetCurrentDirectory(), SevenZipACliRelativePath);

            if (!File.Exists(sevenZipPath))
            {
                throw new FileNotFoundException();
            }

            Process process = new Process
            {
                EnableRaisingEvents = true,
                StartInfo = new ProcessStartInfo
                {
                    FileName = sevenZipPath,
                    Arguments = arguments
                }
            };
            
            process.Start();
            // Blocks the calling thread until extraction finishes, so callers can use the output
            // right after this returns.
            process.WaitForExit();
        }

        private static string GetExtractCommandLineArguments(
            string archiveFullPath, string outputDirectory)
        {
            // x extracts with full folder paths, -y answers yes to every prompt, and -o takes the
            // output folder with no space after it. The quotes allow paths that contain spaces.
            return "x \"" + archiveFullPath +
                   "\" -y -o\"" + outputDirectory + "\"";
        }
    }
}

/*
 * Tests three core helpers. OptionsManager loads a settings file kept beside its own assembly into
 * option classes, matched by their DaltarixOption section name, and saves them back. FileHelper
 * hashes a file with SHA-512. ConsoleSpinner writes a message and then spins on the console. The
 * options test shares that file and the manager's static state, so it deletes the file first and
 * then builds it up step by step.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Daltarix.Core.Helpers;
using Daltarix.Core.Misc;
using Daltarix.Core.Settings.Infrastructure;
using Daltarix.Core.Settings.Managers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Daltarix.Core.Tests
{
    [DaltarixOption(SectionName = "Sample")]
    public class SampleOptions
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The settings file written below never holds an "Absent" section, so GetOptions gives null
    /// for this class.
    /// </summary>
    [DaltarixOption(SectionName = "Absent")]
    public class AbsentOptions
    {
    }

    public class CoreTests
    {
        [Fact]
        public void OptionsManagerMapsUpdatesAndSavesSettingsBesideTheLibrary()
        {
            var settingsPath = Path.Combine(Path.GetDirectoryName(typeof(OptionsManager).Assembly.Location), OptionsManager.SettingsFileName);
            // With no settings file, Initialize throws FileNotFoundException. The delete comes
            // first so that a file left by an earlier run cannot hide that case.
            File.Delete(settingsPath);
            Assert.Throws<FileNotFoundException>(() => OptionsManager.Initialize());

            File.WriteAllText(settingsPath, "{\"Sample\":{\"Name\":\"first\"}}");
            OptionsManager.Initialize();
            Assert.Equal("first", OptionsManager.GetOptions<SampleOptions>().Name);
            Assert.Null(OptionsManager.GetOptions<AbsentOptions>());

            OptionsManager.UpdateOptions("Sample", new SampleOptions { Name = "second" });
            // No option class declares an "Unknown" section, so this update is dropped: it changes
            // nothing, and Save writes no such section, as the last assertion checks.
            OptionsManager.UpdateOptions("Unknown", new SampleOptions { Name = "third" });
            Assert.Equal("second", OptionsManager.GetOptions<SampleOptions>().Name);

            OptionsManager.Save();
            var saved = JObject.Parse(File.ReadAllText(settingsPath));
            Assert.Equal("second", (string)saved["Sample"]["Name"]);
            Assert.Null(saved["Unknown"]);
        }

        [Fact]
        public void FileHelperGivesLowercaseHexSha512()
        {
            var path = Path.GetTempFileName();
            // File.WriteAllText writes UTF-8 without a byte-order mark, so the file holds exactly
            // the three bytes a, b, c that the expected lowercase hex digest is taken over.
            File.WriteAllText(path, "abc");

            Assert.Equal(
                "ddaf35a193617abacc417349ae20413112e6fa4e89a97ea20a9eeee64b55d39a2192992a274fc1a836ba3c23a3feebbd454d4423643ce80e2a9ac94fa54ca49f",
                FileHelper.GetFileSha512Hash(path));
            File.Delete(path);
        }

        [Fact]
        public void ConsoleSpinnerWritesItsMessageSpinsAndBlanksOnDispose()
        {
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                using (var spinner = new ConsoleSpinner("Loading", 10))
                {
                    spinner.Start();
                    // The sleep gives the spinner time to write at least its first four frames,
                    // which the assertion expects right after the message and a space.
                    Thread.Sleep(300);
                }

                // Gives any write still under way after Dispose time to land in the StringWriter
                // before Console.Out is restored; the output must end with the blank and a
                // newline.
                Thread.Sleep(50);
            }
            finally
            {
                Console.SetOut(previous);
            }

            var text = output.ToString();
            Assert.StartsWith("Loading -\\|/", text);
            Assert.EndsWith(" " + Environment.NewLine, text);
        }
    }
}

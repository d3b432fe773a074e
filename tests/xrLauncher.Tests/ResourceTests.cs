using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using xrLauncher.Infrastructure;
using Xunit;

namespace xrLauncher.Tests
{
    public class ResourceTests
    {
        private static readonly string Xaml = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xaml");

        [Fact]
        public void TheLauncherAssemblyHoldsTheStartupWindowAndTheImagesItNames()
        {
            var assembly = typeof(GameHelper).Assembly;
            using var reader = new ResourceReader(assembly.GetManifestResourceStream("xrLauncher.g.resources"));
            var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();

            var startupUri = (string)XDocument.Load(Path.Combine(Xaml, "App.xaml")).Root.Attribute("StartupUri");
            // For example, a StartupUri of MainWindow.xaml is looked up as mainwindow.baml.
            Assert.Contains(Regex.Replace(startupUri, @"\.xaml$", ".baml").ToLowerInvariant(), names);
            // The group captures the path after the pack prefix, up to the closing quote of the
            // attribute.
            var images = Regex.Matches(File.ReadAllText(Path.Combine(Xaml, "MainWindow.xaml")), @"pack://application:,,,/([^""]+)")
                .Cast<Match>().Select(match => match.Groups[1].Value.ToLowerInvariant()).Distinct().ToList();
            // Without this check, an empty image list would pass Assert.All without testing
            // anything.
            Assert.NotEmpty(images);
            Assert.All(images, image => Assert.Contains(image, names));
        }
    }
}

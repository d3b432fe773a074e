using System;
using System.IO;
using xrLauncherUpdater.Infrastructure;
using Xunit;

namespace xrLauncherUpdater.Tests
{
    public class ProgramTests
    {
        private static string RunMain(params string[] args)
        {
            var output = new StringWriter();
            var previousOut = Console.Out;
            var previousIn = Console.In;
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Empty));
            try
            {
                typeof(Constants).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(previousOut);
                Console.SetIn(previousIn);
            }

            return output.ToString();
        }

        [Fact]
        public void MainChecksArgumentsCountAndWorkMode()
        {
            Assert.Equal("Wrong arguments count number.", RunMain().Trim());
            Assert.Equal("Wrong arguments count number.", RunMain("default", "a", "b").Trim());
            Assert.Equal("Wrong work mode.", RunMain("upload", "1.0.0").Trim());
            Assert.Equal("Wrong work mode.", RunMain("5", "1.0.0").Trim());
            Assert.Equal("Wrong work mode.", RunMain("None", "1.0.0").Trim());

            var output = RunMain("DEFAULT", "unknown");
            Assert.Contains("Downloading for update \"unknown\" started...", output);
            Assert.DoesNotContain("Wrong work mode.", output);
        }
    }
}

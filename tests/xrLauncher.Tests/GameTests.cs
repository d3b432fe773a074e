/*
 * Tests two launcher parts that work on a fresh game directory set up by LauncherFixture.
 * GameTypeParser reads each level folder's level.ltx under the configured maps path and groups the
 * levels by the modes listed after "; modes". GameHelper checks for, and starts, the client and
 * dedicated-server executables under bin. The collection attribute puts these tests in the
 * fixture's collection, so they share its mapped options and run one at a time with the other
 * launcher tests.
 */
using System.IO;
using System.Linq;
using Daltarix.Core.Settings.Managers;
using xrLauncher.Infrastructure;
using xrLauncher.Options;
using Xunit;

namespace xrLauncher.Tests
{
    [Collection(nameof(LauncherFixture))]
    public class GameTests
    {
        [Fact]
        public void GameTypeParserGroupsLevelsByTheModesTheirLevelFilesList()
        {
            var gameDirectory = LauncherFixture.NewGameDirectory();
            var maps = Path.Combine(gameDirectory, OptionsManager.GetOptions<ApplicationOptions>().MapsPath);
            // A level folder with no level.ltx: Load must cope with it, and it appears under no
            // mode.
            Directory.CreateDirectory(Path.Combine(maps, "mp_none"));
            // mp_a lists dm and tdm, then a lone ";" line, then ah; since ah is not counted for
            // mp_a, the mode list ends at that line. mp_b lists dm and ah with no final newline.
            // mp_c has the marker but no modes.
            foreach (var (level, text) in new[]
            {
                ("mp_a", "[header]\n; modes\ndm\ntdm\n;\nah\n"),
                ("mp_b", "[header]\n; modes\ndm\nah"),
                ("mp_c", "[header]\n; modes")
            })
            {
                Directory.CreateDirectory(Path.Combine(maps, level));
                File.WriteAllText(Path.Combine(maps, level, "level.ltx"), text);
            }

            GameTypeParser.Load();

            // The order of levels is not checked, so the result is sorted first. A mode that no
            // level lists, such as cta, gives an empty result, not null.
            Assert.Equal(new[] { "mp_a", "mp_b" }, GameTypeParser.GetLevelsByMode("dm").OrderBy(level => level));
            Assert.Equal(new[] { "mp_a" }, GameTypeParser.GetLevelsByMode("tdm"));
            Assert.Equal(new[] { "mp_b" }, GameTypeParser.GetLevelsByMode("ah"));
            Assert.Empty(GameTypeParser.GetLevelsByMode("cta"));
        }

        [Fact]
        public void GameHelperStartsTheClientAndTheDedicatedServerFromTheGameDirectory()
        {
            var gameDirectory = LauncherFixture.NewGameDirectory();
            // The game directory is new, so neither executable exists yet.
            Assert.False(GameHelper.IsClientStartupFileExist());
            Assert.False(GameHelper.IsServerStartupFileExist());
            var client = Path.Combine(gameDirectory, "bin", "xrEngine.exe");
            var server = Path.Combine(gameDirectory, "bin", "dedicated", "xrEngine.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(server));
            File.Copy("xrEngine.exe", client);
            File.Copy("xrEngine.exe", server);
            Assert.True(GameHelper.IsClientStartupFileExist());
            Assert.True(GameHelper.IsServerStartupFileExist());

            // As the log assertions show, the name becomes Player_One (the space becomes an
            // underscore and the quotes are dropped), and the password becomes key (the slash and
            // parentheses are dropped).
            GameHelper.StartGameAsClient("127.0.0.1", "Player \"One\"", "k/e(y)");
            GameHelper.StartGameAsServer("mp_a", "dm", "My server", "4");

            // Each log holds the working directory first, then the arguments. The client runs from
            // the game directory itself.
            Assert.Equal(
                new[] { gameDirectory, "-center-screen", "-start", "client(127.0.0.1/name=Player_One/pass=key)" },
                LauncherFixture.ReadEngineLog(client));
            var serverLog = LauncherFixture.ReadEngineLog(server);
            Assert.Equal(Path.Combine(gameDirectory, "bin"), serverLog[0]);
            // The server runs from bin. Skip(4) passes over the directory line and three arguments
            // that are not checked, then matches the start command, where "My server" becomes
            // My_server.
            Assert.Equal(new[] { "-start", "server(mp_a/dm/hname=My_server/maxplayers=4)", "client(localhost)" }, serverLog.Skip(4));
        }
    }
}

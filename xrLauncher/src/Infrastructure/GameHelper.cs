/*
 * Starts the game's engine executable either as a client joining a server or as a dedicated server
 * with a local client. The game directory comes from the application options, or is a Game folder
 * under the current directory when unset. The existence checks let callers enable launch buttons
 * only when the executable is present. Each supplied value passes through SanitizeArgument before
 * it goes into the command line.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Daltarix.Core.Settings.Managers;
using xrLauncher.Options;

namespace xrLauncher.Infrastructure
{
	public static class GameHelper
	{
		private const string BinFolder = "bin";
		private const string ClientStartupFile = "bin/xrEngine.exe";
		private const string ServerStartupFile = "bin/dedicated/xrEngine.exe";

		public static bool IsClientStartupFileExist()
		{
			return File.Exists(Path.Combine(GetGameDirectory(), ClientStartupFile));
		}

		public static bool IsServerStartupFileExist()
		{
			return File.Exists(Path.Combine(GetGameDirectory(), ServerStartupFile));
		}

		public static void StartGameAsClient(string ip, string nickname, string key)
		{
			var startupFileFullPath = Path.Combine(GetGameDirectory(), ClientStartupFile);

			// Disposing the Process object only releases its handle; the started game keeps
			// running.
			using var process = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					WorkingDirectory = GetGameDirectory(),
					FileName = startupFileFullPath,
					Arguments = $"-center-screen -start client({SanitizeArgument(ip)}/name={SanitizeArgument(nickname)}/pass={SanitizeArgument(key)})"
				}
			};

			process.Start();
		}

		public static void StartGameAsServer(string map, string gameMode, string serverName, string maxPlayersCount)
		{
			var startupFileFullPath = Path.Combine(GetGameDirectory(), ServerStartupFile);
			// The server runs from bin, so the relative ..\fsgame_s.ltx path points at the game
			// directory root.
			var binDirectory = Path.Combine(GetGameDirectory(), BinFolder);

			using var process = new Process
			{
				StartInfo = new ProcessStartInfo
				{
					WorkingDirectory = binDirectory,
					FileName = startupFileFullPath,
					Arguments = $"-i -fsltx ..\\fsgame_s.ltx -start server({SanitizeArgument(map)}/{SanitizeArgument(gameMode)}/hname={SanitizeArgument(serverName)}/maxplayers={SanitizeArgument(maxPlayersCount)}) client(localhost)"
				}
			};
			
			process.Start();
		}

		/// <summary>
		/// Drops quotes, parentheses and slashes, which structure the argument strings built here,
		/// and turns whitespace into underscores: "My (best) server" becomes "My_best_server"; null
		/// or empty gives an empty string.
		/// </summary>
		private static string SanitizeArgument(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			var sb = new StringBuilder(value.Length);
			foreach (var c in value)
			{
				if (c == '"' || c == '(' || c == ')' || c == '/')
				{
					continue;
				}

				sb.Append(char.IsWhiteSpace(c) ? '_' : c);
			}

			return sb.ToString();
		}

		private static string GetGameDirectory()
		{
			var appOptions = OptionsManager.GetOptions<ApplicationOptions>();
			// Without loaded options an empty string is returned, so paths built from it are
			// relative to the working directory.
			if (appOptions == null)
			{
				return string.Empty;
			}

			var gameDirectoryPath = appOptions.GameDirectory;

			// In case directory is not specified, open current directory and search using "Game" as game folder name
			if (string.IsNullOrEmpty(gameDirectoryPath))
			{
				var currentDirectory = Directory.GetCurrentDirectory();
				return Path.Combine(currentDirectory, "Game");
			}

			return gameDirectoryPath;
		}
	}
}

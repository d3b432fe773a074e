/*
 * Builds a static map from game mode to level folder names by scanning each subfolder of the maps
 * directory for a level.ltx file. Load takes the maps path from ApplicationOptions and uses the
 * current directory when the configured game directory is empty or missing. It does nothing if the
 * maps directory does not exist. GetLevelsByMode reads the map afterwards. The map is never
 * cleared, so a second Load call adds each folder name again.
 */
using System.Collections.Generic;
using System.IO;
using Daltarix.Core.Settings.Managers;
using xrLauncher.Options;

namespace xrLauncher.Infrastructure
{
    public static class GameTypeParser
    {
        /// <summary>
        /// Keys are mode lines exactly as read, untrimmed. Each list holds folder names in scan
        /// order.
        /// </summary>
        private static readonly Dictionary<string, List<string>> ModesLevelsMap =
            new Dictionary<string, List<string>>();

        private const string LevelFileName = "level.ltx";
        private const int RowsToSkipBeforeModes = 2;

        public static void Load()
        {
            ApplicationOptions options = OptionsManager.GetOptions<ApplicationOptions>();
            string mapsDirectory = Path.Combine(GetEffectiveGameDirectory(options.GameDirectory), options.MapsPath);

            if (!Directory.Exists(mapsDirectory))
            {
                return;
            }

            string[] levelsDirectories = Directory.GetDirectories(mapsDirectory);

            foreach (string levelsDirectory in levelsDirectories)
            {
                ParseLevelFolder(levelsDirectory);
            }
        }

        public static List<string> GetLevelsByMode(string mode)
        {
            // An unknown mode gets a fresh empty list, but a known mode returns the stored list
            // itself, so a caller's edits change the map.
            if (!ModesLevelsMap.ContainsKey(mode))
            {
                return new List<string>();
            }
            return ModesLevelsMap[mode];
        }

        private static void ParseLevelFolder(string directoryPath)
        {
            string folderName = Path.GetFileName(directoryPath);

            string levelFilePath = Path.Combine(directoryPath, LevelFileName);

            if (!File.Exists(levelFilePath))
            {
                return;
            }

            using (FileStream fileStream = File.OpenRead(levelFilePath))
            using (StreamReader reader = new StreamReader(fileStream))
            {
                // If the file has fewer lines, ReadLine returns null here and the mode loop below
                // ends at once.
                for (int i = 0; i < RowsToSkipBeforeModes; i++)
                {
                    reader.ReadLine();
                }

                List<string> gameModes = new List<string>();

                const string endString = ";";

                bool isOnList = true;

                do
                {
                    string record = reader.ReadLine();
                    // Example: lines "a", "b", "dm", "tdm", ";" yield modes dm and tdm. An empty
                    // line is kept as an empty-string mode.
                    if (record == null || record == endString)
                    {
                        isOnList = false;
                        // In a do-while, continue jumps to the condition, which is now false, so
                        // the loop ends.
                        continue;
                    }
                    gameModes.Add(record);
                }
                while (isOnList);

                foreach (string gameMode in gameModes)
                {
                    if (!ModesLevelsMap.ContainsKey(gameMode))
                    {
                        ModesLevelsMap.Add(gameMode, new List<string>());
                    }
                    ModesLevelsMap[gameMode].Add(folderName);
                }
            }
        }

        private static string GetEffectiveGameDirectory(string gameDirectory)
        {
            if (string.IsNullOrEmpty(gameDirectory) || !Directory.Exists(gameDirectory))
            {
                return Directory.GetCurrentDirectory();
            }

            return gameDirectory;
        }
    }

}

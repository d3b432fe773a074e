/*
 * Server creation panel where the user picks a game mode and map, names the server, sets a player
 * limit and starts the game as a server. Picking a mode stores its Id and refills LevelsList from
 * GameTypeParser; picking a map stores its name in _serverSettings. StartGameClick checks every
 * input in turn and shows a message for the first one that fails, then passes the values to
 * GameHelper.StartGameAsServer. The start button is enabled only when GameHelper reports that the
 * server startup file exists.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using xrLauncher.Infrastructure;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Input;
using xrLauncher.Models;

namespace xrLauncher.Controls
{
    /// <summary>
    /// Логика взаимодействия для ServerContent.xaml
    /// </summary>
    public partial class ServerContent
    {
        /// <summary>
        /// Holds the chosen mode Id and map name. Both stay null until the user makes a selection,
        /// and StartGameClick refuses to start while either is null or empty.
        /// </summary>
        private ServerSettings _serverSettings;

        /// <summary>
        /// Upper bound of the accepted player count and the default text of MaxPlayersCount.
        /// </summary>
        private const int MaxPlayers = 4;

        public struct ServerSettings
        {
            public string Map;

            public string GameType;
        }

        public IEnumerable<GameMode> GameModeList { get; set; }

        public ObservableCollection<string> LevelsList { get; set; } = new ObservableCollection<string>();

        public string MaxPlayersCount { get; set; } = MaxPlayers.ToString();

        public string ServerName { get; set; } = "xrMIVIZA Server";

        public ServerContent()
        {
            InitializeComponent();

            // When no game options are loaded, an empty list is used, so the mode selector shows
            // nothing.
            GameModeList = Daltarix.Core.Settings.Managers.OptionsManager.GetOptions<Options.GameOptions>()?.Modes ?? new List<GameMode>();

            DataContext = this;

            HandleButtonsAvailability();
        }

        private void StartGameClick(object sender, RoutedEventArgs e)
        {
            // With no map row selected, the click is ignored silently, without any message.
            if (MapsList.SelectedIndex == -1)
            {
                return;
            }

            if (string.IsNullOrEmpty(ServerName))
            {
                MessageBox.Show("Server name cannot be empty.");
                return;
            }

            // The count is typed as text, so it is parsed here. "0" and "5" fall outside the range
            // 1..4 and are rejected, while "3" passes.
            if (!int.TryParse(MaxPlayersCount, out int maxPlayers) || maxPlayers < 1 || maxPlayers > MaxPlayers)
            {
                MessageBox.Show("Invalid max players count.");
                return;
            }

            if (string.IsNullOrEmpty(_serverSettings.GameType))
            {
                MessageBox.Show("You should choose a game type before creation of server.");
                return;
            }

            if (string.IsNullOrEmpty(_serverSettings.Map))
            {
                MessageBox.Show("You should choose a map before creation of server.");
                return;
            }

            // Spaces in the name become underscores, so "My Server" is sent as "My_Server".
            GameHelper.StartGameAsServer(_serverSettings.Map, _serverSettings.GameType, ServerName.Replace(" ", "_"), maxPlayers.ToString());
        }

        private void GameModeChanged(object sender, SelectionChangedEventArgs e)
        {
            GameMode mode = (GameMode)GameModes.SelectedItem;
            _serverSettings.GameType = mode.Id;
            FillMapList(mode.Id);
        }

        private void MapChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MapsList.SelectedItem == null)
            {
                return;
            }

            // The map is stored as the selected item's string form.
            _serverSettings.Map = MapsList.SelectedItem.ToString();
        }

        public void FillMapList(string selectedMode)
        {
            // The list is cleared and refilled in place so that anything bound to the same
            // ObservableCollection sees the change.
            LevelsList.Clear();
            foreach (string level in GameTypeParser.GetLevelsByMode(selectedMode))
            {
                LevelsList.Add(level);
            }
        }

        /// <summary>
        /// Setting Handled discards any typed text that contains a non-digit, such as "a" or "-",
        /// while "7" passes through.
        /// </summary>
        private void ValidatePlayersNumberValue(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        public void HandleButtonsAvailability()
        {
            StartGameButton.IsEnabled = GameHelper.IsServerStartupFileExist();
        }
    }
}

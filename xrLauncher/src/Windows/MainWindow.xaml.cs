/*
 * Main launcher window. Construction loads the options, makes sure a game directory is configured,
 * creates a per-user secret key once, and queues the launcher and game update checks. Helpers
 * report back through events, and handlers that touch controls marshal to the UI thread. A game
 * update offer is held until the update grid is clicked, which starts the download. Completion
 * re-checks whether the client executable exists. Connecting passes the entered address, the name
 * and the stored key to GameHelper.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Daltarix.Core.Settings.Managers;
using Daltarix.xrMIVIZA.Domain.Transfer;
using Microsoft.Win32;
using xrLauncher.Infrastructure;
using xrLauncher.Options;

namespace xrLauncher.Windows
{
	public partial class MainWindow
    {
        public bool IsGameUpdateButtonEnabled { get; set; }
        
        public Visibility GameUpdateButtonVisibilityState { get; set; } = Visibility.Hidden;

        public string GameUpdateButtonLabel { get; set; } = string.Empty;

        /// <summary>
        /// Set by the game update handler and cleared once its download starts, so each offer
        /// starts at most one download.
        /// </summary>
        private GameUpdateInfoDto _availableUpdate;

        /// <summary>
        /// Options are initialized before anything reads them, and handlers are subscribed before
        /// the checks are queued so their notifications reach this window. The update checks run at
        /// Loaded priority, while the directory check runs right away and may show a modal picker.
        /// </summary>
        public MainWindow()
        {
            OptionsManager.Initialize();
            GameTypeParser.Load();

            LauncherUpdateHelper.OnUpdateAvailable += OnLauncherUpdateAvailableHandler;
            GameUpdateHelper.OnGameUpdateAvailable += OnGameUpdateAvailableHandler;

            DownloadHelper.OnDownloadUpdateProgress += OnDownloadUpdateProgressHandler;
            DownloadHelper.OnDownloadComplete += OnDownloadCompleteHandler;

            InitializeComponent();

            DataContext = this;

            Dispatcher?.BeginInvoke(new Action(async () => await LauncherUpdateHelper.CheckUpdates()), DispatcherPriority.Loaded);

            CheckGameDirectory();

            Dispatcher?.BeginInvoke(new Action(async () => await GameUpdateHelper.CheckUpdates()), DispatcherPriority.Loaded);

            HandleSecretKey();

            HandleButtonsAvailability();
        }

        /// <summary>
        /// Raised on the download's background thread; Invoke refreshes the buttons on the UI
        /// thread, both here and in ServerContent.
        /// </summary>
        private void OnDownloadCompleteHandler()
        {
            Dispatcher?.Invoke(() =>
            {
                HandleButtonsAvailability();
                ServerContent.HandleButtonsAvailability();
            });
        }

        /// <summary>
        /// Converts bytes to a percentage: 512 of 2048 bytes received sets the bar to 25.
        /// </summary>
        public void OnDownloadUpdateProgressHandler(DownloadProgressChangedEventArgs args)
        {
            Dispatcher?.Invoke(() =>
            {
				ProgressBar1.Value = (double)args.BytesReceived / args.TotalBytesToReceive * 100;
			}, DispatcherPriority.Background);
        }

		private void OnHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DragMove();
		}

		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		private void OnMinimizeButtonClick(object sender, RoutedEventArgs e)
		{
			WindowState = WindowState.Minimized;
		}

		private void OnVkButtonClick(object sender, RoutedEventArgs e)
		{
			Process.Start("https://vk.example/mod-team");
		}

		private void OnYouTubeButtonClick(object sender, RoutedEventArgs e)
		{
			Process.Start("https://video.example/mod-team");
		}

		private void OnDiscordButtonClick(object sender, RoutedEventArgs e)
		{
			Process.Start("https://chat.example/invite/mod-team");
		}

		private void OnApProButtonClick(object sender, RoutedEventArgs e)
		{
			Process.Start("https://forum.example/topic/mod-team");
		}

		private void OnPatreonButtonClick(object sender, RoutedEventArgs e)
		{
			Process.Start("https://donate.example/mod-team");
		}

        private void OnTopNewsButtonClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// If the user confirms, the updater starts with the latest version's hash and the launcher
        /// exits; otherwise nothing happens.
        /// </summary>
        private void OnLauncherUpdateAvailableHandler(Models.Version latestVersion)
        {
	        if (new LauncherUpdateAvailableWindow().ShowDialog() != true)
	        {
		        return;
	        }

	        LauncherUpdateHelper.RunUpdater(latestVersion.Hash);
	        Application.Current.Shutdown();
        }

        /// <summary>
        /// Keeps the offer for the click handler and shows the update grid, labelled for a first
        /// download when isInitial is true and for an update otherwise.
        /// </summary>
        private void OnGameUpdateAvailableHandler(GameUpdateInfoDto updateInfo, bool isInitial)
        {
	        _availableUpdate = updateInfo;

			Dispatcher?.Invoke(() =>
			{
				GameUpdateButtonTextLabel.Content = isInitial ? "Скачать игру" : "Скачать обновление";
				GameUpdateGrid.IsEnabled = true;
				GameUpdateGrid.Visibility = Visibility.Visible;
			});
		}

        /// <summary>
        /// Runs only when no directory is stored. It asks the user and falls back to a Game folder
        /// under the current directory if the dialog is cancelled or returns nothing. It then saves
        /// the choice and refreshes the buttons for the new path.
        /// </summary>
        private void CheckGameDirectory()
        {
	        var appOptions = OptionsManager.GetOptions<ApplicationOptions>();
	        
			if (!string.IsNullOrEmpty(appOptions.GameDirectory))
			{
				return;
			}

            var selectDirectoryWindow = new GameDirectorySelectWindow();
            var dialogResult = selectDirectoryWindow.ShowDialog();

			var gameDirectoryPath = dialogResult.HasValue && dialogResult.Value && !string.IsNullOrEmpty(selectDirectoryWindow.GameDirectory)
				? selectDirectoryWindow.GameDirectory
				: System.IO.Path.Combine(Environment.CurrentDirectory, "Game");

            appOptions.GameDirectory = gameDirectoryPath;
			OptionsManager.UpdateOptions("Application", appOptions);
			OptionsManager.Save();

			HandleButtonsAvailability();
			ServerContent.HandleButtonsAvailability();
		}

        /// <summary>
        /// Ignored when no update is pending. The grid is disabled and the offer cleared as the
        /// download starts, so a second click cannot start it again.
        /// </summary>
        private void OnGridUpdateClick(object sender, MouseButtonEventArgs e)
        {
	        if (_availableUpdate == null)
	        {
		        return;
	        }

	        ProgressBar1.Value = 0;

			GameUpdateGrid.IsEnabled = false;
			DownloadHelper.DownloadFile(_availableUpdate);
			_availableUpdate = null;

			GameUpdateGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Swallows typed text, so the key field cannot be edited by typing.
        /// </summary>
        private void OnSecretKeyInput(object sender, TextCompositionEventArgs e)
        {
	        e.Handled = true;
        }

        /// <summary>
        /// Creates the registry subkey if needed and writes a key only when none exists, so later
        /// runs reuse the same key.
        /// </summary>
        private void HandleSecretKey()
        {
	        using (var key = Registry.CurrentUser.CreateSubKey(Constants.ApplicationConstants.RegistrySubKey))
	        {
		        var val = key.GetValue(Constants.ApplicationConstants.SecretKey);
		        if (val == null)
		        {
			        val = GenerateKey();
			        key.SetValue(Constants.ApplicationConstants.SecretKey, val.ToString());
		        }
	        }
        }

        private string GenerateKey()
        {
	        var key = Guid.NewGuid().ToString("N");
	        var hash = CalculateUserNameHash();

	        return GenerateUniqueKey(key, hash);
        }

        /// <summary>
        /// Returns the MD5 of the Windows user name as 32 lowercase hex characters.
        /// </summary>
        private string CalculateUserNameHash()
        {
	        using (var md5 = System.Security.Cryptography.MD5.Create())
	        {
		        var inputBytes = Encoding.UTF8.GetBytes(Environment.UserName);
		        var hash = md5.ComputeHash(inputBytes);

		        var sb = new StringBuilder();
		        for (var i = 0; i < hash.Length; i++)
		        {
			        sb.Append(hash[i].ToString("x2"));
		        }

		        return sb.ToString();
	        }
        }

        /// <summary>
        /// Overwrites each even index of the GUID with the hash character at that index: guid
        /// "abcd" with hash "1234" gives "1b3d". Here both are 32 characters. Unequal lengths
        /// return the GUID unchanged.
        /// </summary>
        private string GenerateUniqueKey(string guid, string hash)
        {
	        if (guid.Length != hash.Length)
	        {
		        return guid;
	        }
	        
	        var sb = new StringBuilder(guid);
	        for (var i = 0; i < hash.Length; i += 2)
	        {
		        sb[i] = hash[i];
	        }

	        return sb.ToString();
        }

        /// <summary>
        /// Enables connecting only when the client executable exists; when it does, the download
        /// grid is hidden.
        /// </summary>
        private void HandleButtonsAvailability()
        {
	        var clientAvailable = GameHelper.IsClientStartupFileExist();
            ClientConnectButton.IsEnabled = clientAvailable;
			
            if (clientAvailable)
            {
                GameUpdateGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Requires both name and address. The secret key is read from the registry, and a missing
        /// subkey or value shows an error instead of launching.
        /// </summary>
        private void OnClientConnectButtonClick(object sender, RoutedEventArgs e)
        {
	        var name = player_name_TextBox.Text;
	        var ip = ipaddress_connect_TextBox.Text;

	        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(ip))
	        {
		        MessageBox.Show("IP or username is empty.");
		        return;
	        }

	        using (var key = Registry.CurrentUser.OpenSubKey(Constants.ApplicationConstants.RegistrySubKey, true))
	        {
		        var val = key?.GetValue(Constants.ApplicationConstants.SecretKey);
		        if (val == null)
		        {
                    MessageBox.Show("Error occurred during getting secret key.");
                    return;
		        }

		        GameHelper.StartGameAsClient(ip, name, val.ToString());
	        }
        }
	}
}

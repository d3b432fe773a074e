/*
 * Asks the user for a game folder with a folder picker that opens at the current directory. A
 * picked folder is exposed through GameDirectory and closes the window with a true result;
 * cancelling closes it with false.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace xrLauncher.Windows
{
    public partial class GameDirectorySelectWindow : Window
    {
        /// <summary>
        /// Stays empty unless a folder was picked.
        /// </summary>
        public string GameDirectory { get; private set; } = string.Empty;

        public GameDirectorySelectWindow()
        {
            InitializeComponent();
        }

        private void OnSelectClick(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog()
            {
                IsFolderPicker = true,
                InitialDirectory = Directory.GetCurrentDirectory()
            };

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                GameDirectory = dialog.FileName;
                DialogResult = true;

                return;
            }

            DialogResult = false;
        }
    }
}

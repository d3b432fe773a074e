/*
 * Dialog for confirming a launcher update; clicking Yes sets a true dialog result, which closes
 * it.
 */
using System.Windows;

namespace xrLauncher.Windows
{
	public partial class LauncherUpdateAvailableWindow : Window
    {
        public LauncherUpdateAvailableWindow()
        {
            InitializeComponent();
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

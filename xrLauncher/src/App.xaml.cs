/*
 * Allows one launcher instance at a time by claiming a global mutex named after the assembly GUID,
 * and shuts down when another process already holds it.
 */
using System.Threading;
using System.Windows;
using xrLauncher.Windows;

namespace xrLauncher
{
	public partial class App : Application
	{
		/// <summary>
		/// Kept static so the owned mutex stays referenced for the process's lifetime.
		/// </summary>
		private static Mutex _mutex;

		protected override void OnStartup(StartupEventArgs e)
		{
			var guidAttribute = typeof(MainWindow).Assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)[0] as System.Runtime.InteropServices.GuidAttribute;
			_mutex = new Mutex(true, @"Global\" + guidAttribute.Value, out var createdNew);

			if (!createdNew)
			{
				MessageBox.Show("Instance already running.");
				Current.Shutdown();
			}

			base.OnStartup(e);
		}
	}
}

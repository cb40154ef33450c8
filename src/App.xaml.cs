/*
 * Lets only one copy run: the named mutex decides whether the main window opens or the application
 * shuts down.
 */
using System.Windows;
using System.Threading;

namespace ZalreVo
{
	public partial class App : Application
	{
		private Mutex Mutex = null;

		protected override void OnStartup(StartupEventArgs e)
		{
			bool createdNew;

			Mutex = new Mutex(true, "Zalrevo.Application", out createdNew);

			if (createdNew)
			{
				base.OnStartup(e);
				new MainWindow().Show();
			}
			else
				Application.Current.Shutdown();
		}
	}
}

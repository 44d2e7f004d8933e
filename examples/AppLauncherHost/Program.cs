// The host's part: the main window, the identified user's DataSource, and the page shown and
// activated in the window.
using System;
using System.Windows;
using AlaunchAsm;
using ControlCenter;
using QlClr;

namespace AppLauncherHost
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application app = new Application();
			MainWindow window = new MainWindow();
			app.MainWindow = window;
			DataSource ds = new DataSource(BioFrame.GetBioFrame().CurrentIdentifiedUser);

			AppLauncher page = new AppLauncher();
			if (page.IsAvailable())
			{
				page.Initialize(ds);
				window.Content = page.GetPresenter();
				page.OnActivated(null);
			}
			app.Run(window);
		}
	}
}

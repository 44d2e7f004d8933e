// Stand-in for the host's main window, which holds the current page.
using System.Windows;
using System.Windows.Input;

namespace ControlCenter
{
	public class MainWindow : Window
	{
		/// <summary>
		/// The host's command that exports the user after a change; the host binds it, this
		/// stand-in does not, so it never executes.
		/// </summary>
		public static readonly ICommand AutoExportUser = new RoutedCommand("AutoExportUser", typeof(MainWindow));

		public MainWindow()
		{
			Title = InfraTools.GetString("Caption");
			SizeToContent = SizeToContent.WidthAndHeight;
		}
	}
}

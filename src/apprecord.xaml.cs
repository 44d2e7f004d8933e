/*
 * A user control for one launcher entry. Its title, file, parameters and start-path properties
 * read and write the named text boxes directly, so the values live in the controls rather than in
 * fields. Type decides the label, whether the browse button shows, and IsFile, and its setter
 * re-raises those three. Browse either picks a file or opens WebRegList, then reads the chosen
 * registration's fields by reflection. The expander handlers use two flags to move focus into the
 * title or parameters field, but only after the control has had keyboard focus.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.IO;
using System.Windows.Threading;
using System.Threading;

using VistaBridge.UI;

using ControlCenter;

namespace AlaunchAsm
{
	/// <summary>
	/// Interaction logic for AppRecord.xaml
	/// </summary>
	public partial class AppRecord : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Set by the advanced expander's expand handler. OnExpanded clears it the next time it
		/// runs.
		/// </summary>
		private bool _advancedExpanderExpanded = false;
		private bool _gotKeyboardFocus = false;
		private int _selectedModifier = 0;

		/// <summary>
		/// An index into modifComboBox, in the order the constructor adds items: 0 None, 1 Control,
		/// 2 Alt, 3 Alt+Control. The setter refreshes the AppModifiers text.
		/// </summary>
		public int SelectedModifier
		{
			get { return _selectedModifier; }
			set { _selectedModifier = value; OnPropertyChanged("AppModifiers"); }
		}

		/// <summary>
		/// Standard records always browse for a file. Registration records browse only when web
		/// registration is enabled.
		/// </summary>
		public Visibility ShowBrowseButton
		{
			get
			{
				if (Type == QlClr.ApplicationRecordType.Standard ||
					(Type == QlClr.ApplicationRecordType.Registration && AppLauncher.IsWebRegistration))
				{
					return Visibility.Visible;
				}

				return Visibility.Collapsed;
			}
		}

		private QlClr.ApplicationRecordType _type;

		/// <summary>
		/// Registration records are looked up by AppParameters, which OnBrowse fills with the
		/// registration's mGuid. All other types use AppFile.
		/// </summary>
		public BitmapSource AppIcon
		{
			get
			{
				return AppLauncher.GetAppRecordIcon(Type, (Type == QlClr.ApplicationRecordType.Registration) ? AppParameters : AppFile);
			}
		}

        /// <summary>
        /// Uses the same indices as SelectedModifier. For example, 3 gives the Alt+Control text in
        /// parentheses, and 0 or any unknown index gives an empty string.
        /// </summary>
        public string AppModifiers
        {
            get
            {
                switch (SelectedModifier)
                {
                    case 1:
                        return string.Format("({0})", AppLauncher.CreateModifierText(ModifierKeys.Control, true));
                    case 2:
                        return string.Format("({0})", AppLauncher.CreateModifierText(ModifierKeys.Alt, true));
                    case 3:
                        return string.Format("({0})", AppLauncher.CreateModifierText(ModifierKeys.Alt | ModifierKeys.Control, true));
                    default:
                        return "";
                }
            }
        }

		public QlClr.ApplicationRecordType Type
		{
			get { return _type; }
			set { _type = value; OnPropertyChanged("IsFile"); OnPropertyChanged("AppLabel"); OnPropertyChanged("ShowBrowseButton"); }
		}

		/// <summary>
		/// The four function types share one label. Any type not listed gives an empty string.
		/// </summary>
		public string AppLabel
		{
			get
			{
				switch(Type)
				{
					case QlClr.ApplicationRecordType.Standard:
						return ControlCenter.InfraTools.GetString("AppLabelFile");
					case QlClr.ApplicationRecordType.FunctionLogoff:
					case QlClr.ApplicationRecordType.FunctionSwitch:
					case QlClr.ApplicationRecordType.FunctionLock:
					case QlClr.ApplicationRecordType.FunctionShutDown:
						return ControlCenter.InfraTools.GetString("AppLabelFunction");
					case QlClr.ApplicationRecordType.Registration:
						return ControlCenter.InfraTools.GetString("AppLabelWebReg");
				}
				return "";
			}
		}

		public string AppTitle
		{
			get { return titleField.Text; }
			set { titleField.Text = value; }
		}

		public string AppFile
		{
			get { return appField.Text; }
			// Setting the file also refreshes AppIcon, which depends on it.
			set { appField.Text = value; OnPropertyChanged("AppIcon"); }
		}

		public string AppParameters
		{
			get { return paramsField.Text; }
			set { paramsField.Text = value; }
		}

		public string AppStartupPath
		{
			get { return pathField.Text; }
			set { pathField.Text = value; }
		}

		public bool IsFile
		{
			get
			{
				if(Type == QlClr.ApplicationRecordType.Standard)
					return true;
				return false;
			}
		}

		/// <summary>
		/// The combo items must be added in this order so that their indices match the cases in
		/// AppModifiers.
		/// </summary>
		public AppRecord(DataSource ds)
		{
			this.InitializeComponent();
			this.DataContext = ds;

			_advancedExpanderExpanded = false;
			_gotKeyboardFocus = false;

			modifComboBox.Items.Add(AppLauncher.CreateModifierText(ModifierKeys.None, false));
			modifComboBox.Items.Add(AppLauncher.CreateModifierText(ModifierKeys.Control, false));
			modifComboBox.Items.Add(AppLauncher.CreateModifierText(ModifierKeys.Alt, false));
			modifComboBox.Items.Add(AppLauncher.CreateModifierText(ModifierKeys.Alt |
                                               ModifierKeys.Control, false));
		}

		private void OnBrowse(object sender, RoutedEventArgs e)
		{
			// On OK, the title becomes the file name without its extension. For example,
			// C:\Tools\app.exe gives the title app.
			if (Type == QlClr.ApplicationRecordType.Standard)
			{
				System.Windows.Forms.OpenFileDialog diag = new System.Windows.Forms.OpenFileDialog();
				diag.Filter = ControlCenter.InfraTools.GetString("AppLaunchFileSelSpec");

				if (diag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{ 
					AppFile = diag.FileName;
					AppTitle = System.IO.Path.GetFileNameWithoutExtension(diag.FileName);	
				}
			}
			else if (Type == QlClr.ApplicationRecordType.Registration)
			{
				DataSource ds = DataContext as DataSource;
				WebRegList diag = new WebRegList(ds, AppLauncher._pbClrImpl);
				diag.Owner = Application.Current.MainWindow;
				if (diag.ShowDialog() == true)
				{
					object registration = diag._selected._content;
					object[] args = new object[0];
					// The dialog's selected item holds the raw registration object. Its mName and
					// mGuid fields are read by reflection through the type held by AppLauncher.
					AppTitle = AppLauncher._webRegistrationType.InvokeMember("mName", BindingFlags.GetField, null, registration, args) as string;
					AppParameters = AppLauncher._webRegistrationType.InvokeMember("mGuid", BindingFlags.GetField, null, registration, args) as string;

					// Reassigning the file raises AppIcon, so the icon is refreshed using the new
					// AppParameters.
					AppFile = AppFile;
				}
			}
			
			// Walks up the visual tree from the file box to the first ListBox and focuses it. If
			// there is no ListBox, the loop ends when the parent becomes null.
			UIElement parent = appField;
			while (parent != null)
			{
				parent = VisualTreeHelper.GetParent(parent) as UIElement;
				if (parent is ListBox)
				{
					parent.Focus();
					break;
				}
			}
		}

		private void OnExpanded(object sender, RoutedEventArgs e)
		{
			// When the advanced flag is set, it is cleared once and focus is left alone, so the
			// parameters field keeps it. Otherwise the title field is focused after pending input
			// is handled.
			if(_gotKeyboardFocus)
			{
				if (_advancedExpanderExpanded)
				{
					_advancedExpanderExpanded = false;
					return;
				}

				Dispatcher.BeginInvoke(
					(ThreadStart)delegate()
					{
						titleField.Focus();
					},
					DispatcherPriority.Input);
			}
		}
		
		private void OnCollapsed(object sender, RoutedEventArgs e)
		{
			_gotKeyboardFocus = false;
		}
		
		private void OnAdvancedExpanderExpanded(object sender, RoutedEventArgs e)
		{
			// The parameters field is focused only if it is visible. The flag is set so the next
			// OnExpanded call does not move focus to the title.
			if(_gotKeyboardFocus && paramsField.Visibility == Visibility.Visible)
			{
				_advancedExpanderExpanded = true;

				Dispatcher.BeginInvoke(
					(ThreadStart)delegate()
					{
						paramsField.Focus();
					},
					DispatcherPriority.Input);
			}
		}
		
		private void OnAdvancedExpanderCollapsed(object sender, RoutedEventArgs e)
		{
			if(_gotKeyboardFocus)
			{
				Dispatcher.BeginInvoke(
					(ThreadStart)delegate()
					{
						titleField.Focus();
					},
					DispatcherPriority.Input);
			}
		}

		private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			_gotKeyboardFocus = true;
		}
		
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			OnPropertyChanged("SelectedModifier");
			OnPropertyChanged("AppIcon");
		}
		
		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			FocusHelper.Focus(browseButton);
		}

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion
	}
}

/*
 * A dialog for editing a user's ordered list of application records. It offers add, delete,
 * move-up and move-down routed commands, each with a CanExecute check based on the list's count
 * and selection. The window's DataContext is the DataSource, and each new record shares it. The
 * constructor sets IsFullFunction from a per-user application limit when adding in a non-full
 * version. ShowAddButton and ShowMoveButtons are computed on every read, so each change to the
 * list re-raises them by name. OK and Cancel close the window with DialogResult true or false.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using ControlCenter;
using QlClr;
using System.Threading;
using System.Windows.Threading;

namespace AlaunchAsm
{
	/// <summary>
	/// Interaction logic for AppList.xaml
	/// </summary>
	public partial class AppList : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Each command is bound in the constructor to an execute handler and a CanExecute handler.
		/// </summary>
		public static readonly ICommand OnAddCmd = new RoutedCommand("OnAdd", typeof(AppList));
		public static readonly ICommand OnDeleteCmd = new RoutedCommand("OnDelete", typeof(AppList));
		public static readonly ICommand OnMoveUpCmd = new RoutedCommand("OnMoveUp", typeof(AppList));
		public static readonly ICommand OnMoveDownCmd = new RoutedCommand("OnMoveDown", typeof(AppList));
		private bool _isFullFunction = false;

		public bool IsFullFunction
		{
			get { return _isFullFunction; }
			set { _isFullFunction = value; OnPropertyChanged("IsFullFunction"); }
		}


		/// <summary>
		/// The add button is hidden in three cases: adding is not allowed, the list is at the
		/// maximum, or the list holds a single record whose type is neither Standard nor
		/// Registration. For example, one FunctionLock record alone hides the button.
		/// </summary>
		public Visibility ShowAddButton
		{
			get
			{
				if(!IsFullFunction)
					return Visibility.Hidden;
				if(appList.Items.Count >= AppLauncher._maxAssignedApps)
					return Visibility.Hidden;
				if((appList.Items.Count == 1) &&
					((appList.Items[0] as AppRecord).Type != QlClr.ApplicationRecordType.Standard) &&
					((appList.Items[0] as AppRecord).Type != QlClr.ApplicationRecordType.Registration))
					return Visibility.Hidden;
				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Moving needs at least two items, so the move buttons are hidden for zero or one item.
		/// </summary>
		public Visibility ShowMoveButtons
		{
			get
			{
				if(appList.Items.Count <= 1)
					return Visibility.Hidden;
				return Visibility.Visible;
			}
		}

		private AppRecordsList _appRecords;

		public AppRecordsList AppRecords
		{
			get { return _appRecords; }
			set { _appRecords = value; OnPropertyChanged("AppRecords"); }
		}

		public AppList(DataSource ds, AppRecordsList records, bool bAdding)
		{
			InitializeComponent();
			this.DataContext = ds;
			AppRecords = records;

			ControlCenter.InfraTools.PrepareForDragging(this);

			CommandBindings.Add(new CommandBinding(OnAddCmd, OnAdd, CanAdd));
			CommandBindings.Add(new CommandBinding(OnDeleteCmd, OnDelete, CanDelete));
			CommandBindings.Add(new CommandBinding(OnMoveUpCmd, OnMoveUp, CanMoveUp));
			CommandBindings.Add(new CommandBinding(OnMoveDownCmd, OnMoveDown, CanMoveDown));

			// The limit only applies when adding in a non-full version. For example, with the
			// default limit of 1 and a user who already has one application, adding is disabled
			// and the link opens the upgrade page instead.
			if(bAdding && !ds.IsFullVersion)
			{
				// Check if the number of applications is below the limit
				// Get limitation number "MaxApps" (default = 1)

				BioFrame bf = BioFrame.GetBioFrame();
				
                uint appLimiation = bf.GetLimitationNumber("AppLauncher", "MaxApps", 1);
                Dictionary<uint, System.Collections.ArrayList> apps = ds.IdentifiedUser.Applications;
				// The count is the number of keys in the user's application dictionary.
				if( (uint)apps.Count >= appLimiation)
				{
					// if user already has the max number of apps defined
					// Go up to upgrade page, which is customizable
					IsFullFunction = false;
					bralazoLink.Click += (e, q) => OnBralazoLink();
				}
				else
				{
					// User does not have the max number of apps defined.
					// Let the user add app
					IsFullFunction = true;
				}
			}
			else
			{
				IsFullFunction = true;
			}
		}
		
		/// <summary>
		/// Opens the upgrade page from policy, or its default, with a lang query. The query value
		/// is the specific-culture name derived from the infrastructure language.
		/// </summary>
		private void OnBralazoLink()
		{
			CultureInfo ci = new CultureInfo(UnmanagedUtils.InfraGetLangId());
			string url = InfraTools.GetPolicy<string>(Constants.UpgradeWebPage, Constants.UpgradeWebPageDefault);
			Process.Start(url + string.Format("?lang={0}", System.Globalization.CultureInfo.CreateSpecificCulture(ci.Name).Name));
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
		#endregion
        
		/// <summary>
		/// Appends a Standard record and selects it as the last item. Focus moves into its title
		/// field through the dispatcher at Input priority, so the selection and list focus take
		/// effect first.
		/// </summary>
		private void OnAdd(object sender, RoutedEventArgs e)
		{
			DataSource ds = DataContext as DataSource;
			AppRecord rec = new AppRecord(ds);
			rec.Type = QlClr.ApplicationRecordType.Standard;
			AppRecords.Add(rec);
			appList.SelectedIndex = (appList.Items.Count-1);
			appList.Focus();
			Dispatcher.BeginInvoke(DispatcherPriority.Input, (ThreadStart)delegate() { (appList.SelectedItem as AppRecord).titleField.Focus(); });
			OnPropertyChanged("CanAddRecord");
			OnPropertyChanged("ShowMoveButtons");
			OnPropertyChanged("ShowAddButton");
		}

		/// <summary>
		/// Applies the same count and single-function-record rules as ShowAddButton, without
		/// checking IsFullFunction.
		/// </summary>
		private void CanAdd(object sender, CanExecuteRoutedEventArgs e)
		{
			if(appList.Items.Count == 1)
			{
				AppRecord rec = appList.Items[0] as AppRecord;
				if ((rec.Type != QlClr.ApplicationRecordType.Standard) &&
						(rec.Type != QlClr.ApplicationRecordType.Registration))
				{
					e.CanExecute = false;
					return;
				}
			}
			e.CanExecute = appList.Items.Count < AppLauncher._maxAssignedApps;
		}

		/// <summary>
		/// After the user confirms, removes the item at the selected index; CanDelete guarantees
		/// that an item is selected. On No, focus goes back to the list.
		/// </summary>
		private void OnDelete(object sender, RoutedEventArgs e)
		{
			if(MessageBoxResult.Yes == MessageBox.Show(this, ControlCenter.InfraTools.GetString("DeleteApplication"), ControlCenter.InfraTools.GetString("Caption"), MessageBoxButton.YesNo, MessageBoxImage.Question))
			{
				Thread.Sleep(100);
				AppRecords.RemoveAt(appList.SelectedIndex);
				OnPropertyChanged("CanAddRecord");
				OnPropertyChanged("ShowMoveButtons");
				OnPropertyChanged("ShowAddButton");				
			}
			else
			{
				appList.Focus();
			}
		}
		
		private void CanDelete(object sender, CanExecuteRoutedEventArgs e)
		{
			// Delete requires a selection.
			e.CanExecute = appList.SelectedIndex >= 0;
		}

		private void OnMoveUp(object sender, RoutedEventArgs e)
		{
			AppRecords.Move(appList.SelectedIndex, appList.SelectedIndex - 1);
		}

		/// <summary>
		/// The first item cannot move up.
		/// </summary>
		private void CanMoveUp(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = appList.SelectedIndex > 0;
		}
		
		private void OnMoveDown(object sender, RoutedEventArgs e)
		{
			AppRecords.Move(appList.SelectedIndex, appList.SelectedIndex + 1);
		}

		/// <summary>
		/// Allowed only for a selected item that is not last. For example, with 3 items and index 2
		/// selected, the result is false.
		/// </summary>
		private void CanMoveDown(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = appList.SelectedIndex >= 0 && appList.SelectedIndex < (appList.Items.Count - 1);
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
            DialogResult = true;
            Close();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
            DialogResult = false;
            Close();
        }

		/// <summary>
		/// When the list holds exactly one record, it is selected and focused so the user can edit
		/// it at once.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			OnPropertyChanged("CanAddRecord");
			OnPropertyChanged("ShowAddButton");
			if(appList.Items.Count == 1)
			{
				appList.SelectedIndex = 0;
				appList.Focus();
			}
		}
		
		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			FocusHelper.Focus(okButton);
		}
	}
}

/*
 * Lets a user assign applications, web registrations and system actions (lock, logoff, hibernate,
 * control center) to enrolled fingers, and keeps a set of per-finger collections in step with the
 * identified user's Applications dictionary. OnActivated rebuilds those collections from the
 * dictionary. FileDropped and the add/remove routed events change the dictionary, assign it back
 * through its property and run AutoExportUser when it can execute. Editing takes two steps: an
 * "-ing" handler shows an AppList dialog and buffers the results in mAddedRecords, and the
 * matching "-ed" handler commits them. After each change UpdateBiomenuFinger recomputes which
 * fingers are enabled and droppable, and password bank features go through reflection on types
 * cached in static fields.
 */
using System;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using QlClr;
using System.Windows.Media.Imaging;
using ControlCenter;
using System.Collections.Generic;
using System.Windows.Media;
using System.IO;
using VistaBridge.UI;
using System.Collections;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;
using System.Drawing.Imaging;
using System.Drawing;

namespace AlaunchAsm
{

	public partial class AppLauncher : UserControl, IPage, INotifyPropertyChanged
	{

		/// <summary>
		/// Presenters handed out by GetPresenter; each one removes itself from this list when its
		/// OnRelease fires.
		/// </summary>
		List<IPagePresenter> _pagePresenters = new List<IPagePresenter>();


		/// <summary>
		/// Bindable collections. EnrolledFingers, EnabledFingers, AllowDropFingers and Applications
		/// hold finger numbers 0–9, while ToolTips and AppImages are indexed by finger number and
		/// need ten entries.
		/// </summary>
		public static DependencyProperty EnrolledFingersProperty = DependencyProperty.Register("EnrolledFingers", typeof(ObservableCollection<byte>), typeof(AppLauncher));
		public static DependencyProperty EnabledFingersProperty = DependencyProperty.Register("EnabledFingers", typeof(ObservableCollection<byte>), typeof(AppLauncher));
		public static DependencyProperty AllowDropFingersProperty = DependencyProperty.Register("AllowDropFingers", typeof(ObservableCollection<byte>), typeof(AppLauncher));
		public static DependencyProperty ApplicationsProperty = DependencyProperty.Register("Applications", typeof(ObservableCollection<byte>), typeof(AppLauncher));
		public static DependencyProperty ToolTipsProperty = DependencyProperty.Register("ToolTips", typeof(ObservableCollection<string>), typeof(AppLauncher));
		public static DependencyProperty AppImagesProperty = DependencyProperty.Register("AppImages", typeof(ObservableCollection<BitmapSource>), typeof(AppLauncher));

		public ObservableCollection<byte> EnrolledFingers { get { return (ObservableCollection<byte>)GetValue(EnrolledFingersProperty); } set { SetValue(EnrolledFingersProperty, value); } }
		public ObservableCollection<byte> EnabledFingers { get { return (ObservableCollection<byte>)GetValue(EnabledFingersProperty); } set { SetValue(EnabledFingersProperty, value); } }
		public ObservableCollection<byte> AllowDropFingers { get { return (ObservableCollection<byte>)GetValue(AllowDropFingersProperty); } set { SetValue(AllowDropFingersProperty, value); } }
		public ObservableCollection<byte> Applications { get { return (ObservableCollection<byte>)GetValue(ApplicationsProperty); } set { SetValue(ApplicationsProperty, value); } }
		public ObservableCollection<string> ToolTips { get { return (ObservableCollection<string>)GetValue(ToolTipsProperty); } set { SetValue(ToolTipsProperty, value); } }
		public ObservableCollection<BitmapSource> AppImages { get { return (ObservableCollection<BitmapSource>)GetValue(AppImagesProperty); } set { SetValue(AppImagesProperty, value); } }

		/// <summary>
		/// Records built from an AppList dialog by OnAppAdding or OnAppRemoving, then copied and
		/// cleared by OnAppAdded or OnAppRemoved; a non-empty buffer means the dialog produced
		/// records to store.
		/// </summary>
		System.Collections.ArrayList mAddedRecords = new System.Collections.ArrayList();
		/// <summary>
		/// Enrolled fingers with no assignment. OnActivated fills it, and add, remove and drop keep
		/// it current; UpdateBiomenuFinger reads its count.
		/// </summary>
		List<uint> mFreeFingers = new List<uint>();
		/// <summary>
		/// Finger whose tooltip UpdateBiomenuFinger last set to the biomenu text, or -1 for none,
		/// so that the next update can reset that tooltip to null.
		/// </summary>
		int mLastDisabledFinger = -1;

		/// <summary>
		/// Set in OnActivated; WebRegistrationExists dereferences it, so it must not run before the
		/// page has been activated.
		/// </summary>
		public static DataSource _dataSource = null;
		/// <summary>
		/// Holds the library default until the static constructor replaces it with the
		/// AppLaunchMaxApps policy value.
		/// </summary>
		public static int _maxAssignedApps = QlClr.ApplicationRecord.MaxRecords;
		/// <summary>
		/// Reflection handles into the password bank assembly, loaded in OnActivated. They stay
		/// null until then, and also when the policies disable the feature or loading throws.
		/// </summary>
		public static Type _pbClrImplType = null;
		public static object _pbClrImpl = null;
		public static Type _registrationType = null;
		public static Type _registrationFolderType = null;
		public static Type _webRegistrationType = null;

		/// <summary>
		/// True only when the machine policy is set (it defaults to 0, off), the user policy is not
		/// 0 (it defaults to 1) and the password bank instance was created.
		/// </summary>
		public static bool IsPwdBank
		{
			get
			{
				return InfraTools.GetPolicy<int>("AppLaunchAllowPwdBank", 0) != 0 &&
					InfraTools.GetUserPolicy<int>("AsmapwdbankShow", 1) != 0 && 
					_pbClrImpl != null;
			}
		}

		/// <summary>
		/// An empty guid makes FindWebReg accept any web registration, so this reports whether the
		/// user has at least one.
		/// </summary>
		public static bool IsWebRegistration
		{
			get 
			{
				return IsPwdBank && WebRegistrationExists("");
			}
		}

		/// <summary>
		/// Sets the passport before reading the folder tree. A zero pointer is passed when
		/// BioFrame's current identified user has the same identity as this page's user; otherwise
		/// the user's own passport is passed. The search then starts at the root folder.
		/// </summary>
		public static bool WebRegistrationExists(string guid)
		{
			BioFrame bf = BioFrame.GetBioFrame();
			if (bf.CurrentIdentifiedUser != null && bf.CurrentIdentifiedUser.UserIdentity == _dataSource.IdentifiedUser.UserIdentity)
			{
				object[] args = new object[] { System.IntPtr.Zero };
				_pbClrImplType.InvokeMember("SetPassport", System.Reflection.BindingFlags.InvokeMethod, null, _pbClrImpl, args);
			}
			else
			{
				object[] args = new object[] { _dataSource.IdentifiedUser.GetPassport() };
				_pbClrImplType.InvokeMember("SetPassport", System.Reflection.BindingFlags.InvokeMethod, null, _pbClrImpl, args);
			}

			object[] zero = new object[] { };
			object rootFolder = _pbClrImplType.InvokeMember("GetRootFolder", System.Reflection.BindingFlags.InvokeMethod, null, _pbClrImpl, zero);

			return FindWebReg(rootFolder, guid);
		}

		/// <summary>
		/// Depth-first search. Subfolders are searched before the folder's own registrations, and
		/// the search stops at the first match. The fields mSubfolders, mRegistrations and mGuid
		/// are read by reflection. For example, if the guid X sits in subfolder A of the root,
		/// FindWebReg(root, "X") returns true from A without scanning the root's own registrations.
		/// </summary>
		static public bool FindWebReg(object folder, string guid)
		{
			bool bExist = false;
			object[] zero = new object[] { };

			// enum subfolders
			ArrayList folders = _registrationFolderType.InvokeMember("mSubfolders",
					System.Reflection.BindingFlags.GetField, null, folder, zero) as ArrayList;
			foreach (object f in folders)
			{
				if (FindWebReg(f, guid))
				{
					bExist = true;
					break;
				}
			}

			// enum current folder registrations
			if (!bExist)
			{
				ArrayList regs = _registrationFolderType.InvokeMember("mRegistrations", System.Reflection.BindingFlags.GetField, null,
					folder, zero) as ArrayList;
				foreach (object o in regs)
				{
					// Exact type equality, so only objects whose runtime type is the web
					// registration type count; derived types do not.
					if (o.GetType() == _webRegistrationType)
					{
						// An empty guid matches the first web registration found.
						if (guid == "")
						{
							bExist = true;
							break;
						}
						else
						{
							String rguid = _registrationType.InvokeMember("mGuid",
								System.Reflection.BindingFlags.GetField, null, o, zero) as string;
							if (guid == rguid)
							{
								bExist = true;
								break;
							}
						}
					}
				}
			}
			return bExist;
		}



		public static bool IsHibernateAvailable { get { return mIsHibernateAvailable; } }
		static bool mIsHibernateAvailable = false;


		static AppLauncher()
		{
			// The policy overrides the library's maximum number of records per finger for every
			// instance.
			_maxAssignedApps = InfraTools.GetPolicy("AppLaunchMaxApps", QlClr.ApplicationRecord.MaxRecords);
		}


		public AppLauncher()
		{

			InitializeComponent();

			// The static flag is reset for each new instance; OnActivated later sets it from
			// BioFrame and raises the change.
			mIsHibernateAvailable = false;
		}


		/// <summary>
		/// True for zero or one enrolled finger and false while EnrolledFingers is null; the change
		/// is raised only from OnActivated.
		/// </summary>
		public bool IsSingleFinger { get { return EnrolledFingers != null && EnrolledFingers.Count < 2; } }

		/// <summary>
		/// Gives placeholders before OnActivated: all ten fingers enabled, nothing enrolled or
		/// assigned, and ten null tooltip and image slots so that indexing by finger number works.
		/// </summary>
		public void Initialize(DataSource ds)
		{
			DataContext = ds;

			ObservableCollection<byte> enabledFingers = new ObservableCollection<byte>();
			for (int i = 0; i < 10; ++i)
			{
				enabledFingers.Add((byte)i);
			}
			EnabledFingers = enabledFingers;
			EnrolledFingers = new ObservableCollection<byte>();
			AllowDropFingers = new ObservableCollection<byte>();
			Applications = new ObservableCollection<byte>();
			ObservableCollection<string> tips = new ObservableCollection<string>();
			for (int i = 0; i < 10; ++i)
			{
				tips.Add(null);
			}
			ToolTips = tips;
			ObservableCollection<BitmapSource> images = new ObservableCollection<BitmapSource>();
			for (int i = 0; i < 10; ++i)
			{
				images.Add(null);
			}
			AppImages = images;
		}

		/// <summary>
		/// First step of adding. It opens AppList in add mode with an empty list and converts each
		/// entry that has a title or a file. Returning without Handled lets the add go on to
		/// OnAppAdded. A cancelled dialog, or one with only empty entries, marks the event handled
		/// and takes the finger back out of Applications.
		/// </summary>
		private void OnAppAdding(object sender, RoutedPropertyChangedEventArgs<byte> e)
		{
			try
			{
				DataSource ds = DataContext as DataSource;

				AppRecordsList records = new AppRecordsList();

				AppList list = new AppList(ds, records, true);
				list.Owner = Application.Current.MainWindow;
				if (list.ShowDialog().GetValueOrDefault() && records.Count > 0)
				{
					foreach (AppRecord ar in records)
					{
						if (ar.AppTitle.Length > 0 || ar.AppFile.Length > 0)
						{
							QlClr.ApplicationRecord r = new QlClr.ApplicationRecord(QlClr.ApplicationRecordType.Unknown);
							r.mRecordType = ar.Type;
							r.mTitle = ar.AppTitle;
							r.mApplication = ar.AppFile;
							r.mParameters = ar.AppParameters;
							r.mDirectory = ar.AppStartupPath;
							// Combo index to flags: 1 gives Control (0x2), 2 gives Alt (0x1), 3
							// gives both (0x3), and 0 gives none. These bits match WPF
							// ModifierKeys, which GetToolTipFromAppRecords casts them to.
							r.mModifiers = 0;
							if (ar.modifComboBox.SelectedIndex == 1 || ar.modifComboBox.SelectedIndex == 3)
							{
								r.mModifiers |= 0x2; // ctrl
							}

							if (ar.modifComboBox.SelectedIndex == 2 || ar.modifComboBox.SelectedIndex == 3)
							{
								r.mModifiers |= 0x1; //alt
							}

							mAddedRecords.Add(r);
						}
					}
					if (mAddedRecords.Count > 0)
					{
						return;
					}
				}
				e.Handled = true;
				Applications.Remove(e.NewValue);
			}
			catch (Exception ex)
			{
				InfraTools.ShowError(Application.Current.MainWindow, ex);
			}
		}

		/// <summary>
		/// Second step of adding. The buffer is copied and then cleared so that the next dialog
		/// starts empty, and the copy becomes the finger's record list.
		/// </summary>
		private void OnAppAdded(object sender, RoutedPropertyChangedEventArgs<byte> e)
		{
			try
			{
				DataSource ds = DataContext as DataSource;

				Dictionary<uint, System.Collections.ArrayList> existingApps = ds.IdentifiedUser.Applications;
				System.Collections.ArrayList newRecords = new System.Collections.ArrayList(mAddedRecords);
				mAddedRecords.Clear();

				existingApps[e.NewValue] = newRecords;
				// The modified dictionary is assigned back so that the change goes through the
				// Applications setter before the export.
				ds.IdentifiedUser.Applications = existingApps;

				if (MainWindow.AutoExportUser.CanExecute(null))
					MainWindow.AutoExportUser.Execute(null);

				ToolTips[e.NewValue] = GetToolTipFromAppRecords(newRecords);
				AppImages[e.NewValue] = GetIconFromAppRecords(newRecords);

				// The finger now has an assignment, so it leaves the free list before the enabled
				// and droppable sets are recomputed.
				mFreeFingers.Remove(e.NewValue);
				UpdateBiomenuFinger(existingApps);

			}
			catch (Exception ex)
			{
				InfraTools.ShowError(Application.Current.MainWindow, ex);
			}
		}


		/// <summary>
		/// First step of an edit. The finger's stored records are loaded into an AppList dialog in
		/// edit mode. OK buffers the edited entries for OnAppRemoved; cancel marks the event
		/// handled.
		/// </summary>
		private void OnAppRemoving(object sender, RoutedPropertyChangedEventArgs<byte> e)
		{
			try
			{
				DataSource ds = DataContext as DataSource;
				Dictionary<uint, System.Collections.ArrayList> existingApps = ds.IdentifiedUser.Applications;

				// The indexer throws when the finger has no entry; the catch below shows that as
				// an error.
				System.Collections.ArrayList regs = existingApps[e.NewValue];
				AppRecordsList records = new AppRecordsList();
				foreach (QlClr.ApplicationRecord r in regs)
				{
					AppRecord ar = new AppRecord(ds);
					ar.Type = r.mRecordType;
					ar.AppTitle = r.mTitle;
					ar.AppFile = r.mApplication;
					ar.AppParameters = r.mParameters;
					ar.AppStartupPath = r.mDirectory;

					// Reverse of the combo mapping: 0x3 gives index 3, 0x2 alone gives 1, 0x1
					// alone gives 2, and no bits leaves the record's default selection.
					if ((r.mModifiers & 0x2) != 0) // ctrl
					{
						if ((r.mModifiers & 0x1) != 0) //alt
						{
							ar.SelectedModifier = 3;
						}
						else
						{
							ar.SelectedModifier = 1;
						}
					}
					else if ((r.mModifiers & 0x1) != 0) //alt
					{
						ar.SelectedModifier = 2;
					}
					records.Add(ar);
				}

				AppList list = new AppList(ds, records, false);
				list.Owner = Application.Current.MainWindow;
				// The finger is put back into Applications before the dialog; OnAppRemoved takes
				// it out again only if the edit leaves no records.
				Applications.Add(e.NewValue);
				if (list.ShowDialog().GetValueOrDefault())
				{
					foreach (AppRecord ar in records)
					{
						if (ar.AppTitle.Length > 0 || ar.AppFile.Length > 0)
						{
							QlClr.ApplicationRecord r = new QlClr.ApplicationRecord(QlClr.ApplicationRecordType.Unknown);
							r.mRecordType = ar.Type;
							r.mTitle = ar.AppTitle;
							r.mApplication = ar.AppFile;
							r.mParameters = ar.AppParameters;
							r.mDirectory = ar.AppStartupPath;
							r.mModifiers = 0;
							if (ar.modifComboBox.SelectedIndex == 1 || ar.modifComboBox.SelectedIndex == 3)
							{
								r.mModifiers |= 0x2; // ctrl
							}

							if (ar.modifComboBox.SelectedIndex == 2 || ar.modifComboBox.SelectedIndex == 3)
							{
								r.mModifiers |= 0x1; //alt
							}

							mAddedRecords.Add(r);
						}
					}
				}
				else
				{
					e.Handled = true;
				}
			}
			catch (Exception ex)
			{
				InfraTools.ShowError(Application.Current.MainWindow, ex);
			}
		}

		/// <summary>
		/// Commits an edit. If the dialog left no non-empty entries, the assignment is deleted and
		/// the finger becomes free. Otherwise the buffered records replace the finger's list, with
		/// a new tooltip and icon.
		/// </summary>
		private void OnAppRemoved(object sender, RoutedPropertyChangedEventArgs<byte> e)
		{
			try
			{
				DataSource ds = DataContext as DataSource;
				Dictionary<uint, System.Collections.ArrayList> existingApps = ds.IdentifiedUser.Applications;

				if (mAddedRecords.Count == 0)
				{
					existingApps.Remove(e.NewValue);
					ds.IdentifiedUser.Applications = existingApps;
					if (MainWindow.AutoExportUser.CanExecute(null))
						MainWindow.AutoExportUser.Execute(null);

					AppImages[e.NewValue] = null;
					ToolTips[e.NewValue] = null;
					Applications.Remove(e.NewValue);
					mFreeFingers.Add(e.NewValue);
				}
				else
				{
					System.Collections.ArrayList newRecords = new System.Collections.ArrayList(mAddedRecords);
					mAddedRecords.Clear();

					existingApps[e.NewValue] = newRecords;
					ds.IdentifiedUser.Applications = existingApps;
					if (MainWindow.AutoExportUser.CanExecute(null))
						MainWindow.AutoExportUser.Execute(null);

					ToolTips[e.NewValue] = GetToolTipFromAppRecords(newRecords);
					AppImages[e.NewValue] = GetIconFromAppRecords(newRecords);
				}
				UpdateBiomenuFinger(existingApps);
			}
			catch (Exception ex)
			{
				InfraTools.ShowError(Application.Current.MainWindow, ex);
			}
		}


		#region IPage Impl

		/// <summary>
		/// Always allows leaving this page.
		/// </summary>
		public bool IsChangePossible(ref object page)
		{
			return true;
		}

		public string GetName()
		{
			return InfraTools.GetString("ApplicationLauncher");
		}

		public string GetDescription()
		{
			return InfraTools.GetString("ApplicationLauncherDesc");
		}

		/// <summary>
		/// Ten link slots, all empty; LinkFired does nothing.
		/// </summary>
		public Array GetLinks()
		{
			string[] links = { null, null, null, null, null, null, null, null, null, null };
			return links;
		}

		/// <summary>
		/// The same skin image serves as the background of the numbered icon in
		/// GetIconFromAppRecords.
		/// </summary>
		public BitmapSource GetIcon()
		{
			BitmapImage appIcon = new BitmapImage();
			appIcon.BeginInit();
			appIcon.UriSource = new Uri(Skin.GetSkinPath() + "/ctaplaun.png", UriKind.RelativeOrAbsolute);
			appIcon.EndInit();
			return appIcon;
		}

		public void LinkFired(byte number)
		{

		}

		/// <summary>
		/// Each call makes a new presenter hosting this page and tracks it until it is released.
		/// </summary>
		public PagePresenter GetPresenter()
		{
			PagePresenter target = new PagePresenter();
			target.ChildPage = this;
			target.OnRelease += delegate(IPagePresenter pagePresenter)
			{
				_pagePresenters.Remove(pagePresenter);
			};
			_pagePresenters.Add(target);
			return target;
		}

		/// <summary>
		/// Handles drops on a finger. The data is either internal "AppLaunchDnD" data carrying an
		/// ApplicationRecord or a shell file drop. A record of type Unknown moves another finger's
		/// assignment, and other record types are predefined actions. The method decides between
		/// replacing and appending, applies the edition limit, builds the record list, stores it
		/// and sets the matching Finger property on HandsCtl. Handled is true when the drop was
		/// accepted and false when it was rejected.
		/// </summary>
		public void FileDropped(object sender, RoutedPropertyChangedEventArgs<Hands.DropType> e)
		{
			byte finger = e.NewValue.sender;
			bool bReplacing = false;

			if (e.NewValue.data.GetDataPresent("AppLaunchDnD"))
			{
				QlClr.ApplicationRecord dragged = e.NewValue.data.GetData("AppLaunchDnD") as QlClr.ApplicationRecord;
				if (dragged.mRecordType == QlClr.ApplicationRecordType.Unknown)
				{
					// The single character at index 9 of mApplication is parsed as the source
					// finger number. Dropping a finger onto itself is rejected without changes.
					byte srcFinger = Convert.ToByte(dragged.mApplication.Substring(9, 1));
					if (finger == srcFinger)
					{
						e.Handled = false;
						return;
					}
					bReplacing = true;
				}
			}

			DataSource ds = DataContext as DataSource;

			Dictionary<uint, System.Collections.ArrayList> existingApps = ds.IdentifiedUser.Applications;
			bool bAdding = true;
			bool bOverwrite = false;
			// When the target already has records, bAdding true means a fresh list replaces the
			// old one after the user confirms. Internal drags always replace. A shell file drop is
			// appended only if the list is below the maximum, its first record is an App and
			// FileDrop data is present. For example, with a maximum of 3 and two App records, a
			// dropped file becomes the third; with three records the replace prompt appears.
			if (existingApps.ContainsKey(finger))
			{
				bAdding = e.NewValue.data.GetDataPresent("AppLaunchDnD");
				if (!bAdding)
				{
					System.Collections.ArrayList regs = existingApps[finger];
					if (regs.Count == AppLauncher._maxAssignedApps ||
						((QlClr.ApplicationRecord)regs[0]).mRecordType != QlClr.ApplicationRecordType.App ||
						!e.NewValue.data.GetDataPresent(DataFormats.FileDrop))
					{
						bAdding = true;
					}
				}
				if (bAdding)
				{
					if (MessageBoxResult.No == MessageBox.Show(Application.Current.MainWindow, InfraTools.GetString("ReplaceApplication"), InfraTools.GetString("Caption"),
						MessageBoxButton.YesNo, MessageBoxImage.Question))
					{
						e.Handled = false;
						return;
					}
					bOverwrite = true;
				}
			}

			//-- check we could add a new application
			// ignore limitation if we are replacing an app or overwriting an app
			BioFrame bf = BioFrame.GetBioFrame();
			// The limit (default 1) counts assigned fingers, not records. It applies in the
			// non-full version unless the drop moves another finger's assignment or the user
			// confirmed an overwrite. For example, with a limit of 1 and one finger assigned, a
			// drop that needs a new assignment shows the options dialog and is rejected.
			uint nbMaxApps = bf.GetLimitationNumber("AppLauncher", "MaxApps", 1);
			if (!bReplacing && !bOverwrite && !ds.IsFullVersion && existingApps.Count >= nbMaxApps)
			{
				// display options window
				AppRecordsList records = new AppRecordsList();

				AppList list = new AppList(ds, records, true);
				list.Owner = Application.Current.MainWindow;
				list.ShowDialog();
				e.Handled = false;
				return;
			}


			// When appending, the finger's existing list object is changed in place; otherwise a
			// new list is started.
			ArrayList addedNewRecords = bAdding ? new ArrayList() : existingApps[finger];

			QlClr.ApplicationRecord rec = new QlClr.ApplicationRecord(QlClr.ApplicationRecordType.Unknown);

			if (e.NewValue.data.GetDataPresent("AppLaunchDnD"))
			{
				QlClr.ApplicationRecord dragged = e.NewValue.data.GetData("AppLaunchDnD") as QlClr.ApplicationRecord;
				if (dragged.mRecordType == QlClr.ApplicationRecordType.Unknown)
				{
					byte srcFinger = Convert.ToByte(dragged.mApplication.Substring(9, 1));
					// A moved assignment gives the target the source finger's own list object
					// rather than a copy.
					addedNewRecords = existingApps[srcFinger];
				}
				else
				{
					rec.mRecordType = dragged.mRecordType;
					switch (rec.mRecordType)
					{
						// The user picks a password bank registration. Its name becomes the title
						// and application, and its guid goes into mParameters, which
						// GetIconFromAppRecords uses for web records to check that the
						// registration still exists.
						case ApplicationRecordType.Web:
							WebRegList regList = new WebRegList(ds, _pbClrImpl);
							regList.Owner = Application.Current.MainWindow;
							if (regList.ShowDialog() == false)
							{
								e.Handled = false;
								return;
							}

							object reg = regList._selected._content;
							object[] zero = new object[] { };
							rec.mTitle = _webRegistrationType.InvokeMember("mName", System.Reflection.BindingFlags.GetField, 
								null, reg, zero) as string;
							rec.mApplication = rec.mTitle;
							rec.mParameters = _webRegistrationType.InvokeMember("mGuid", System.Reflection.BindingFlags.GetField,
								null, reg, zero) as string;
							rec.mDirectory = dragged.mDirectory;
							break;

						case ApplicationRecordType.Lock:
						case ApplicationRecordType.Logoff:
						case ApplicationRecordType.Hibernate:
						case ApplicationRecordType.ControlCenter:
							rec.mTitle = dragged.mTitle;
							rec.mApplication = dragged.mTitle;
							rec.mParameters = dragged.mParameters;
							rec.mDirectory = dragged.mDirectory;
							break;
						// Any other dragged record type is rejected.
						default:
							e.Handled = false;
							return;
					}
					addedNewRecords.Add(rec);
				}

				// The dragged image is used only when "Visual" data is present; otherwise
				// AppImages keeps whatever was there for this finger.
				if (e.NewValue.data.GetDataPresent("Visual"))
				{
					AppImages[finger] = e.NewValue.data.GetData(DataFormats.Bitmap) as BitmapSource;
				}
			}
			else if (e.NewValue.data.GetDataPresent(DataFormats.FileDrop))
			{
				// Only the first dropped path is used. The title is the file name without
				// extension, and parameters and directory keep their defaults.
				string[] filePaths = e.NewValue.data.GetData(DataFormats.FileDrop, true) as string[];
				rec.mRecordType = QlClr.ApplicationRecordType.App;
				rec.mTitle = System.IO.Path.GetFileNameWithoutExtension(filePaths[0]);
				rec.mApplication = filePaths[0];
				addedNewRecords.Add(rec);

				// Built from the whole list, so appending a second record switches the finger to
				// the numbered icon.
				AppImages[finger] = GetIconFromAppRecords(addedNewRecords);
			}
			else
			{
				e.Handled = false;
				return;
			}

			ToolTips[finger] = GetToolTipFromAppRecords(addedNewRecords);

			existingApps[finger] = addedNewRecords;
			ds.IdentifiedUser.Applications = existingApps;
			if (MainWindow.AutoExportUser.CanExecute(null))
				MainWindow.AutoExportUser.Execute(null);

			// Reflection sets the HandsCtl property named "Finger" plus the digit, for example
			// Finger3, to true.
			System.Reflection.PropertyInfo fingerProperty = HandsCtl.GetType().GetProperty("Finger" + finger.ToString());
			fingerProperty.SetValue(HandsCtl, true, null);
			e.Handled = true;


			if (mFreeFingers.Contains(finger))
			{
				mFreeFingers.Remove(finger);
			}
			UpdateBiomenuFinger(existingApps);
		}

		/// <summary>
		/// Measuring with unbounded space gives the control's natural size; GetMaxWidth does the
		/// same for width.
		/// </summary>
		public virtual double GetMaxHeight()
		{
			Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
			return this.DesiredSize.Height;
		}

		public virtual double GetMaxWidth()
		{
			Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
			return this.DesiredSize.Width;
		}

		public virtual string GetId()
		{
			return "AppLauncher";
		}

		/// <summary>
		/// Runs on each activation. It caches the data source for the static helpers, builds the
		/// link text, tries once per activation to load the password bank while none is loaded,
		/// then rebuilds every per-finger collection from the user's data and recomputes the
		/// enabled and droppable sets.
		/// </summary>
		public virtual void OnActivated(IPage lastPage)
		{
			DataSource ds = (DataSource)DataContext;
			_dataSource = ds;
			ds.Instructions = InfraTools.GetString("ApplicationLauncherInstr");

			try
			{
				// set links
				ds.Links = "/" + ds.GetPage("StartPage").GetName() + "|StartPage/\r\r/" +
					ds.GetPage("Identity").GetName() + "|Identity/\r/" +
					(ds.GetPage("Applications").WillActivate() ? ds.GetPage("Applications").GetName() + "|Applications/\r/" : "") +
					ds.GetPage("Settings").GetName() + "|Settings/\r/" +
					ds.GetPage("Help").GetName() + "|Help/\r\r/" +
					InfraTools.GetString("EnrollMoreFinger") + "|HandsPage/";
			}
			catch (Exception)
			{
			}

			if (_pbClrImpl == null)
			{
				try
				{
					if (InfraTools.GetPolicy("AppLaunchAllowPwdBank", 0) != 0 && InfraTools.GetUserPolicy("AsmapwdbankShow", 1) != 0)
					{
						// Loaded by assembly name; GetType is called with throwOnError true, so a
						// missing type throws and the empty catch leaves the feature off until the
						// next activation tries again.
						System.Reflection.Assembly pbClr = System.Reflection.Assembly.Load("pbclr");
						_pbClrImplType = pbClr.GetType("PasswordBankClr.PbClrImpl", true, false);
						_pbClrImpl = Activator.CreateInstance(_pbClrImplType);

						_registrationType = pbClr.GetType("PasswordBankClr.Registration", true, false);
						_registrationFolderType = pbClr.GetType("PasswordBankClr.RegistrationFolder", true, false);
						_webRegistrationType = pbClr.GetType("PasswordBankClr.WebRegistration", true, false);
					}
				}
				catch (Exception)
				{

				}
				// Raised after every load attempt, successful or not, so bindings to IsPwdBank
				// re-read it.
				OnPropertyChanged(new PropertyChangedEventArgs("IsPwdBank"));
			}

			ObservableCollection<byte> enrolledFingers = new ObservableCollection<byte>();
			ObservableCollection<byte> fingers = new ObservableCollection<byte>();
			ObservableCollection<string> tips = new ObservableCollection<string>();
			ObservableCollection<BitmapSource> images = new ObservableCollection<BitmapSource>();

			mFreeFingers.Clear();

			BioFrame bf = BioFrame.GetBioFrame();
			mIsHibernateAvailable = bf.IsHibernateAvailable;
			OnPropertyChanged(new PropertyChangedEventArgs("IsHibernateAvailable"));
			OnPropertyChanged(new PropertyChangedEventArgs("IsWebRegistration"));

			List<uint> enrolled = ds.IdentifiedUser.EnrolledFingers;
			var existingFingers = ds.IdentifiedUser.Applications;
			// Adds exactly one tooltip and one image per finger index 0–9, so the slots stay
			// aligned with finger numbers; enrolled fingers with no assignment go to the free
			// list.
			for (uint i = 0; i < 10; ++i)
			{
				if (enrolled.Contains(i))
				{
					enrolledFingers.Add((byte)i);
					if (existingFingers.ContainsKey(i))
					{
						fingers.Add((byte)i);
						tips.Add(GetToolTipFromAppRecords(existingFingers[i]));
						images.Add(GetIconFromAppRecords(existingFingers[i]));
					}
					else
					{
						mFreeFingers.Add(i);
						tips.Add(null);
						images.Add(null);
					}
				}
				else
				{
					tips.Add(null);
					images.Add(null);
				}
			}
			ToolTips = tips;
			AppImages = images;

			EnrolledFingers = enrolledFingers;
			Applications = fingers;

			UpdateBiomenuFinger(existingFingers);
			OnPropertyChanged(new PropertyChangedEventArgs("IsSingleFinger"));
		}

		/// <summary>
		/// When exactly one enrolled finger is free, it is left out of both sets and its tooltip
		/// shows the biomenu text; otherwise every finger is enabled. A finger can't take drops
		/// once its list holds the maximum number of records, unless that maximum is 1, in which
		/// case a drop replaces. For example, with a maximum of 3, a finger holding three records
		/// is enabled but not droppable.
		/// </summary>
		public void UpdateBiomenuFinger(Dictionary<uint, System.Collections.ArrayList> apps)
		{
			// set enabled fingers
			ObservableCollection<byte> enabled = new ObservableCollection<byte>();
			ObservableCollection<byte> allowDrop = new ObservableCollection<byte>();
			for (uint i = 0; i < 10; ++i)
			{
				if ((mFreeFingers.Count != 1) || (mFreeFingers[0] != i))
				{
					//-- a finger can be set as normal assignement only
					enabled.Add((byte)i);

					//-- but not for biomenu action if it has a biomenu assignement
					if (AppLauncher._maxAssignedApps == 1 || !apps.ContainsKey(i) || apps[i].Count != AppLauncher._maxAssignedApps)
						allowDrop.Add((byte)i);
				}
			}
			EnabledFingers = enabled;
			AllowDropFingers = allowDrop;

			// The previously marked finger had no assignment, so null is its normal tooltip.
			if (mLastDisabledFinger != -1)
			{
				ToolTips[mLastDisabledFinger] = null;
				mLastDisabledFinger = -1;
			}
			if (mFreeFingers.Count == 1)
			{
				mLastDisabledFinger = (int)mFreeFingers[0];
				ToolTips[mLastDisabledFinger] = InfraTools.GetString("BiomenuFinger");
			}
		}



		public virtual bool WillActivate()
		{
			return true;
		}

		public virtual void CustomAction(string param)
		{

		}

		/// <summary>
		/// Available unless BioFrame's limitation for this page id is something other than 1, which
		/// is also its default.
		/// </summary>
		public virtual bool IsAvailable()
		{
			BioFrame bf = BioFrame.GetBioFrame();
			return bf.GetLimitationNumber(GetId(), "Available", 1) == 1;
		}
		#endregion

		/// <summary>
		/// Joins each non-empty title with carriage returns and skips empty ones; it returns null
		/// when nothing is left. For example, a 45-character title keeps its first 40 characters,
		/// trailing spaces are trimmed and "..." is added; with mModifiers 0x3 the line also gets "
		/// (Control + Alt)".
		/// </summary>
		private string GetToolTipFromAppRecords(System.Collections.ArrayList records)
		{
			string ttip = "";
			foreach (QlClr.ApplicationRecord r in records)
			{
				if (r.mTitle.Length != 0)
				{
					if (ttip.Length != 0)
					{
						ttip += "\r";
					}
					if (r.mTitle.Length > 40)
					{
						ttip += r.mTitle.Substring(0, 40);
						ttip = ttip.TrimEnd(' ');
						ttip += "...";
					}
					else
					{
						ttip += r.mTitle;
					}

					// The cast works because the stored bits match ModifierKeys: Alt is 1 and
					// Control is 2.
					System.Windows.Input.ModifierKeys modifs = (System.Windows.Input.ModifierKeys)r.mModifiers;
					if (modifs != System.Windows.Input.ModifierKeys.None)
					{
						ttip += String.Format(" ({0})", CreateModifierText(modifs, true));
					}
				}
			}
			if (ttip.Length != 0)
				return ttip;
			return null;
		}

		/// <summary>
		/// With exactly one record it returns that record's type icon, and web records are checked
		/// by the guid in mParameters. With any other count, including zero, it draws the count in
		/// 80-point text at (20, 0) over the base skin image, using this control's font family and
		/// foreground. For example, three records give a "3" badge.
		/// </summary>
		private BitmapSource GetIconFromAppRecords(System.Collections.ArrayList records)
		{
			if (records.Count == 1)
			{
				QlClr.ApplicationRecord r = records[0] as QlClr.ApplicationRecord;
				return GetAppRecordIcon(r.mRecordType,
					r.mRecordType == ApplicationRecordType.Web ? r.mParameters : r.mApplication);
			}
			else
			{
				// numbered image
				BitmapImage appIcon = new BitmapImage();
				appIcon.BeginInit();
				appIcon.UriSource = new Uri(Skin.GetSkinPath() + "/ctaplaun.png", UriKind.RelativeOrAbsolute);
				appIcon.EndInit();

				FormattedText text = new FormattedText(String.Format("{0}", records.Count),
					Thread.CurrentThread.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
					new Typeface(FontFamily, System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, new System.Windows.FontStretch()),
					80, Foreground);

				DrawingVisual image = new DrawingVisual();
				DrawingContext dc = image.RenderOpen();
				dc.DrawImage(appIcon, new Rect(0, 0, appIcon.Width, appIcon.Height));
				dc.DrawText(text, new System.Windows.Point(20, 0));
				dc.Close();

				// The output uses the base image's pixel size; DpiX is passed for both axes.
				RenderTargetBitmap rtb = new RenderTargetBitmap(
                    appIcon.PixelWidth, appIcon.PixelHeight,
                    appIcon.DpiX, appIcon.DpiX, System.Windows.Media.PixelFormats.Pbgra32);
				rtb.Render(image);

				return rtb;
			}
		}



		/// <summary>
		/// Long format combines the verified-finger text, the key names and the key-pressed text,
		/// for example "&lt;verified&gt; + Alt &lt;pressed&gt;"; short format gives only the key
		/// names, such as "Control + Alt". None returns the verified text in both formats, and any
		/// other combination returns an empty string.
		/// </summary>
		public static string CreateModifierText(System.Windows.Input.ModifierKeys modifs, bool bShortFormat)
		{
			string strVFL = InfraTools.GetString("AppFingerVerified");
			string strKP = InfraTools.GetString("AppKeyPressed");

			//-- get the good modifier text for first column
			switch (modifs)
			{
				case System.Windows.Input.ModifierKeys.None:
					{
						return strVFL;
					}

				case System.Windows.Input.ModifierKeys.Control:
					{
						if (!bShortFormat)
							return String.Format("{0} + {1} {2}", strVFL, (System.Windows.Input.ModifierKeys.Control).ToString(), strKP);
						else
							return String.Format("{0}", (System.Windows.Input.ModifierKeys.Control).ToString());
					}

				case System.Windows.Input.ModifierKeys.Alt:
					{
						if (!bShortFormat)
							return String.Format("{0} + {1} {2}", strVFL, (System.Windows.Input.ModifierKeys.Alt).ToString(), strKP);
						else
							return String.Format("{0}", (System.Windows.Input.ModifierKeys.Alt).ToString());
					}

				case (System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Alt):
					{
						if (!bShortFormat)
							return String.Format("{0} + {1} + {2} {3}", strVFL, (System.Windows.Input.ModifierKeys.Control).ToString(), (System.Windows.Input.ModifierKeys.Alt).ToString(), strKP);
						else
							return String.Format("{0} + {1}", (System.Windows.Input.ModifierKeys.Control).ToString(), (System.Windows.Input.ModifierKeys.Alt).ToString());
					}
			}
			return "";
		}

		/// <summary>
		/// App records use the file's own icon and turn grey when the path is neither a file nor a
		/// directory. Web records turn grey when the password bank is off or the guid is not found,
		/// which requires _dataSource to be set. Hibernate turns grey when it is unavailable. Other
		/// listed types use a skin image, and unlisted types get the stock application icon.
		/// </summary>
		public static BitmapSource GetAppRecordIcon(QlClr.ApplicationRecordType type, string application)
		{
			BitmapSource icon = null;
			bool bGrey = false;
			string iconsUri = "";

			switch (type)
			{
				case QlClr.ApplicationRecordType.App:
					icon = GetAppIconAsBitmap(application);
					if (!File.Exists(application) && !Directory.Exists(application))
					{
						bGrey = true;
					}
					break;

				case QlClr.ApplicationRecordType.Web:
					iconsUri = "/cappweb.png";
					if (!IsPwdBank || !WebRegistrationExists(application))
					{
						bGrey = true;
					}
					break;

				case QlClr.ApplicationRecordType.Lock:
					iconsUri = "/capplock.png";
					break;
				case QlClr.ApplicationRecordType.Logoff:
					iconsUri = "/capplogf.png";
					break;
				case QlClr.ApplicationRecordType.Hibernate:
					iconsUri = "/capphib.png";
					if (!IsHibernateAvailable)
					{
						bGrey = true;
					}
					break;
				case QlClr.ApplicationRecordType.ControlCenter:
					iconsUri = "/cappcc.png";
					break;
				default:
					return StockIcons.Application;

			}

			// Null only for non-App types, because GetAppIconAsBitmap always returns a bitmap.
			if (icon == null)
			{
				BitmapImage appIcon = new BitmapImage();
				appIcon.BeginInit();
				appIcon.UriSource = new Uri(Skin.GetSkinPath() + iconsUri, UriKind.RelativeOrAbsolute);
				appIcon.EndInit();
				icon = appIcon;
			}

			if (bGrey)
				return MakeGrayscale(icon, type);

			return icon;
		}

		/// <summary>
		/// Directories get the stock folder icon. Otherwise the icon associated with the file is
		/// extracted and converted at full size, and any exception falls back to the stock
		/// application icon.
		/// </summary>
		static private unsafe BitmapSource GetAppIconAsBitmap(String sAppFilePath)
		{
			try
			{
				Icon appIcon = null;

				if (System.IO.Directory.Exists(sAppFilePath))
				{
					return StockIcons.Folder;
				}
				else
				{
					appIcon = Icon.ExtractAssociatedIcon(sAppFilePath);
				}
				BitmapSource bitmap = Imaging.CreateBitmapSourceFromHIcon(appIcon.Handle,
														new System.Windows.Int32Rect(), null);
				appIcon.Dispose();
				return bitmap;
			}
			catch (Exception)
			{

			}
			return StockIcons.Application;
		}

		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Copies the source pixels into a buffer that is read as 32bpp premultiplied ARGB. Each
		/// colour channel becomes 0.30R + 0.59G + 0.11B with alpha kept, and a red "!" is then
		/// drawn. For a 32x32 source at 32 bits per pixel, the stride is 32 * 4 = 128 bytes and the
		/// buffer is 4096 bytes.
		/// </summary>
		public static unsafe BitmapSource MakeGrayscale(BitmapSource original, QlClr.ApplicationRecordType type)
		{
			// original
			int width = original.PixelWidth;
			int height = original.PixelHeight;

			// Get Stride for bytes
			int stride = (width * ((original.Format.BitsPerPixel + 7) / 8));

			// Gets Bytes for all pixels in image
			byte[] pixelBytes = new byte[height * stride];
			original.CopyPixels(pixelBytes, stride, 0);

			Bitmap image = null;
			//Get the source bitmap
			fixed (byte* pixels = pixelBytes)
			{
				// The pixels are copied while the buffer is pinned, since it may move afterwards.
				using (Bitmap pinned = new Bitmap(width, height, stride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, new IntPtr(pixels)))
					image = new Bitmap(pinned);
			}

			Bitmap result = new Bitmap(image.Width, image.Height);
			Graphics g = Graphics.FromImage(result);

			//the color matrix used to change the image to grey scale
			ColorMatrix colorMatrix = new ColorMatrix(
					new float[][] { 
						new float[] { 0.30f, 0.30f, 0.30f, 0, 0 },
						new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
						new float[] { 0.11f, 0.11f, 0.11f, 0, 0 }, 
						new float[] { 0, 0, 0, 1, 0},
						new float[] { 0, 0, 0, 0, 1 },
					});

			ImageAttributes imageAttributes = new ImageAttributes();

			//Sets the color matrix
			imageAttributes.SetColorMatrix(colorMatrix);

			//To sharpen the warning sign
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

			// App icons are drawn shifted 7 pixels right to leave room for a small "!" on the
			// left; other icons keep their full area and get a larger "!".
			if (type == ApplicationRecordType.App)
			{
				//Draw the new image using the image attribute of the color matrix
				g.DrawImage(image, new Rectangle(7, 0, image.Width - 7, image.Height),
									0, 0, image.Width, image.Height,
									GraphicsUnit.Pixel, imageAttributes);

				//Draw the warning sign
				using (Font font = new Font("Verdana", 16))
					g.DrawString("!", font, System.Drawing.Brushes.Red, new PointF(-5, 0));
			}
			else
			{
				//Draw the new image using the image attribute of the color matrix
				g.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height),
									0, 0, image.Width, image.Height,
									GraphicsUnit.Pixel, imageAttributes);

				//Draw the warning sign
				using (Font font = new Font("Verdana", 50))
					g.DrawString("!", font, System.Drawing.Brushes.Red, new PointF(-6, -10));
			}
			//Dispose the Graphics object
			g.Dispose();
			imageAttributes.Dispose();
			image.Dispose();

			// Create the ImageSource for the grayscale image
			IntPtr hBitmap = result.GetHbitmap();
			// The GDI bitmap handle is converted to a WPF image and then freed with DeleteObject,
			// so the handle does not outlive this call.
			BitmapSource grayBitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
					hBitmap,
					IntPtr.Zero,
					System.Windows.Int32Rect.Empty,
					BitmapSizeOptions.FromEmptyOptions());
			DeleteObject(hBitmap);
			result.Dispose();

			//return the gray scale image
			return grayBitmapSource;
		}

		#region INotifyPropertyChanged Implementation

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raised together with PropertyChanged so that bindings to static properties such as
		/// IsPwdBank and IsHibernateAvailable refresh; the sender is still the instance.
		/// </summary>
		public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (null != PropertyChanged)
				PropertyChanged(this, e);
			if (null != StaticPropertyChanged)
				StaticPropertyChanged(this, e);
		}
		#endregion

		private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Moves keyboard focus to the page border each time visibility changes.
			ControlCenter.FocusHelper.Focus(_border);
		}
	}
}

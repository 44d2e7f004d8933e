/*
 * A dialog that shows a tree of folders and web registrations built from an object reached only
 * through reflection. The constructor sets that object's passport, fetches its root folder and
 * wraps it in AppLaunchPbStuff, which builds the whole subtree at once. The tree's selection is
 * kept in _selected, and OK is possible only when a non-container is chosen. After the dialog
 * closes, AppRecord reads _selected._content to get the raw registration. On load, every tree item
 * is expanded.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Reflection;


using ControlCenter;

namespace AlaunchAsm
{
    /// <summary>
    /// Interaction logic for WebRegList.xaml
    /// </summary>
    public partial class WebRegList : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Public so the caller can read the chosen item after ShowDialog returns true.
        /// </summary>
        public AppLaunchPbStuff _selected;
        private ObservableCollection<Stuff> _stuff;
        private AppLaunchPbStuff _root;

        public ObservableCollection<Stuff> Stuff
        {
            get { return _stuff; }
        }

        /// <summary>
        /// Returns false for no selection or a folder, and also when reading the selection throws.
        /// </summary>
        public bool IsWebRegSelected
        {
            get
            {
                try
                {
                    return _selected != null && !_selected.IsContainer;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public WebRegList(DataSource ds, object pbclr)
        {
		    this.InitializeComponent();
		    ControlCenter.InfraTools.PrepareForDragging(this);
		    AppLaunchPbStuff._pbclr = pbclr;

            QlClr.BioFrame bf = QlClr.BioFrame.GetBioFrame();
            // When the edited user is the currently identified user, IntPtr.Zero is passed.
            // Otherwise that user's own passport is passed.
            if (bf.CurrentIdentifiedUser != null && bf.CurrentIdentifiedUser.UserIdentity == ds.IdentifiedUser.UserIdentity)
            {
                object[] args1 = { IntPtr.Zero };
                AppLauncher._pbClrImplType.InvokeMember("SetPassport", BindingFlags.InvokeMethod, null, pbclr, args1);
            }
            else
            {
                object[] args2 = { ds.IdentifiedUser.GetPassport() };
                AppLauncher._pbClrImplType.InvokeMember("SetPassport", BindingFlags.InvokeMethod, null, pbclr, args2);
            }
			
			_stuff = new ObservableCollection<Stuff>();

			object[] args = new object[0];
			object root = AppLauncher._pbClrImplType.InvokeMember("GetRootFolder", BindingFlags.InvokeMethod, null, pbclr, args);
			_root = new AppLaunchPbStuff(root, true);
			_root.Name = ControlCenter.InfraTools.GetString("PbRootFolder");
			_stuff.Add(_root);
		}
 
        /// <summary>
        /// Measures with unlimited space and returns the height the window wants.
        /// </summary>
        public virtual double GetMaxHeight()
        {
            this.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return this.DesiredSize.Height;
        }

		private void OnOk(object sender, RoutedEventArgs e)
		{
            DialogResult = true;
            Close();
		}

		private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
            _selected = treeView.SelectedItem as AppLaunchPbStuff;
            OnPropertyChanged("IsWebRegSelected");
		}

		private void OnDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// A double click on a web registration confirms it as OK does.
			if (IsWebRegSelected)
				OnOk(sender, e);
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
            DialogResult = false;
            Close();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			OnPropertyChanged("Stuff");
			ExpandRecursively(treeView, true);
		}

		/// <summary>
		/// Children are handled before this item is expanded, and layout is updated after each
		/// pass. The second pass reaches item containers created only after the first pass's
		/// expansion and layout. Items are visited from last to first.
		/// </summary>
		private void ExpandRecursively(ItemsControl itemsControl, bool expand)
		{
			for (int pass = 0; pass < 2; pass++)
			{
				ItemContainerGenerator gen = itemsControl.ItemContainerGenerator;
				for (int i = itemsControl.Items.Count - 1; i >= 0; i--)
				{
					ItemsControl childControl = gen.ContainerFromIndex(i) as ItemsControl;
					if (childControl != null)
						ExpandRecursively(childControl, expand);
				}

				TreeViewItem treeItem = itemsControl as TreeViewItem;
				if (treeItem != null)
					treeItem.IsExpanded = expand;

				itemsControl.UpdateLayout();

			}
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

    /// <summary>
    /// Wraps one folder or registration object, storing its raw form in _content. _pbclr is static
    /// and is set by each new WebRegList.
    /// </summary>
    public class AppLaunchPbStuff : Stuff
    {
        public object _content;
		public static object _pbclr;

		public AppLaunchPbStuff(object pbObject, bool bFolder)
        {
			object[] args = new object[0];
            if (bFolder)
            {
				this.Name = AppLauncher._registrationFolderType.InvokeMember("mName", BindingFlags.GetField, null, pbObject, args) as string;
                this.IsContainer = true;
                this.Icon = VistaBridge.UI.StockIcons.Folder;

				// A subfolder is added only if it has at least one child, so empty folders are
				// pruned at every level.
				System.Collections.ArrayList subFolders = AppLauncher._registrationFolderType.InvokeMember("mSubfolders", BindingFlags.GetField, null, pbObject, args) as System.Collections.ArrayList;
				foreach (object o in subFolders)
				{
					AppLaunchPbStuff subFolder = new AppLaunchPbStuff(o, true);
					if (subFolder.MoreStuff.Count > 0)
						this.MoreStuff.Add(subFolder);
				}

				System.Collections.ArrayList regs = AppLauncher._registrationFolderType.InvokeMember("mRegistrations", BindingFlags.GetField, null, pbObject, args) as System.Collections.ArrayList;
				foreach (object o in regs)
				{
					// Only objects whose exact type is the web registration type are kept.
					// Subclasses and other registration types are skipped.
					if (o.GetType() == AppLauncher._webRegistrationType)
						this.MoreStuff.Add(new AppLaunchPbStuff(o, false));
				}
            }
            else
            {
				// Registration leaves take their name through the registration type and use the
				// Web.ico icon from the skin folder.
				this.Name = AppLauncher._registrationType.InvokeMember("mName", BindingFlags.GetField, null, pbObject, args) as string;
				this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(Skin.GetSkinPath() + @"/Web.ico"));
            }
			_content = pbObject;
		}
   }
}

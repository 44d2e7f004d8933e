// Stand-in for the host's Hands control: the user's ten fingers, drawn plainly as two rows of
// five slots, which the user clicks, drops onto and drags from.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QlClr;

namespace ControlCenter
{
	public class Hands : UserControl
	{
		/// <summary>
		/// What was dropped, and onto which finger.
		/// </summary>
		public class DropType
		{
			public byte sender;
			public IDataObject data;
		}

		public static readonly DependencyProperty EnrolledFingersProperty = RegisterCollection("EnrolledFingers", typeof(ObservableCollection<byte>));
		public static readonly DependencyProperty EnabledFingersProperty = RegisterCollection("EnabledFingers", typeof(ObservableCollection<byte>));
		public static readonly DependencyProperty AllowDropFingersProperty = RegisterCollection("AllowDropFingers", typeof(ObservableCollection<byte>));
		public static readonly DependencyProperty ApplicationsProperty = RegisterCollection("Applications", typeof(ObservableCollection<byte>));
		public static readonly DependencyProperty ToolTipsProperty = RegisterCollection("ToolTips", typeof(ObservableCollection<string>));
		public static readonly DependencyProperty AppImagesProperty = RegisterCollection("AppImages", typeof(ObservableCollection<BitmapSource>));

		public ObservableCollection<byte> EnrolledFingers { get { return (ObservableCollection<byte>)GetValue(EnrolledFingersProperty); } set { SetValue(EnrolledFingersProperty, value); } }
		public ObservableCollection<byte> EnabledFingers { get { return (ObservableCollection<byte>)GetValue(EnabledFingersProperty); } set { SetValue(EnabledFingersProperty, value); } }
		public ObservableCollection<byte> AllowDropFingers { get { return (ObservableCollection<byte>)GetValue(AllowDropFingersProperty); } set { SetValue(AllowDropFingersProperty, value); } }
		public ObservableCollection<byte> Applications { get { return (ObservableCollection<byte>)GetValue(ApplicationsProperty); } set { SetValue(ApplicationsProperty, value); } }
		public ObservableCollection<string> ToolTips { get { return (ObservableCollection<string>)GetValue(ToolTipsProperty); } set { SetValue(ToolTipsProperty, value); } }
		public ObservableCollection<BitmapSource> AppImages { get { return (ObservableCollection<BitmapSource>)GetValue(AppImagesProperty); } set { SetValue(AppImagesProperty, value); } }

		/// <summary>
		/// The finger is marked while it is in Applications. Setting one raises no event.
		/// </summary>
		public bool Finger0 { get { return IsMarked(0); } set { Mark(0, value); } }
		public bool Finger1 { get { return IsMarked(1); } set { Mark(1, value); } }
		public bool Finger2 { get { return IsMarked(2); } set { Mark(2, value); } }
		public bool Finger3 { get { return IsMarked(3); } set { Mark(3, value); } }
		public bool Finger4 { get { return IsMarked(4); } set { Mark(4, value); } }
		public bool Finger5 { get { return IsMarked(5); } set { Mark(5, value); } }
		public bool Finger6 { get { return IsMarked(6); } set { Mark(6, value); } }
		public bool Finger7 { get { return IsMarked(7); } set { Mark(7, value); } }
		public bool Finger8 { get { return IsMarked(8); } set { Mark(8, value); } }
		public bool Finger9 { get { return IsMarked(9); } set { Mark(9, value); } }

		public event RoutedPropertyChangedEventHandler<byte> PreviewFingerAdded;
		public event RoutedPropertyChangedEventHandler<byte> FingerAdded;
		public event RoutedPropertyChangedEventHandler<byte> PreviewFingerRemoved;
		public event RoutedPropertyChangedEventHandler<byte> FingerRemoved;
		public event RoutedPropertyChangedEventHandler<DropType> DropFile;

		Border[] mSlots = new Border[10];
		Image[] mImages = new Image[10];
		int mPressedFinger = -1;
		Point mPressPoint;

		public Hands()
		{
			UniformGrid grid = new UniformGrid();
			grid.Columns = 5;
			for (byte n = 0; n < 10; ++n)
			{
				byte finger = n;
				mImages[n] = new Image();
				TextBlock number = new TextBlock();
				number.Text = n.ToString();
				Grid slotContent = new Grid();
				slotContent.Children.Add(mImages[n]);
				slotContent.Children.Add(number);

				Border slot = new Border();
				slot.Width = 72;
				slot.Height = 72;
				slot.Margin = new Thickness(4);
				slot.Background = Brushes.White;
				slot.BorderBrush = Brushes.SteelBlue;
				slot.Child = slotContent;
				ToolTipService.SetShowOnDisabled(slot, true);
				slot.MouseLeftButtonDown += delegate(object sender, MouseButtonEventArgs e) { mPressedFinger = finger; mPressPoint = e.GetPosition(this); };
				slot.MouseMove += delegate(object sender, MouseEventArgs e) { OnFingerMouseMove(finger, e); };
				slot.MouseLeftButtonUp += delegate { OnFingerMouseUp(finger); };
				slot.Drop += delegate(object sender, DragEventArgs e) { OnFingerDrop(finger, e); };
				mSlots[n] = slot;
				grid.Children.Add(slot);
			}
			Content = grid;
			Redraw();
		}

		static DependencyProperty RegisterCollection(string name, Type type)
		{
			return DependencyProperty.Register(name, type, typeof(Hands), new PropertyMetadata(OnCollectionReplaced));
		}

		static void OnCollectionReplaced(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			Hands hands = (Hands)d;
			if (e.OldValue != null)
				((INotifyCollectionChanged)e.OldValue).CollectionChanged -= hands.OnCollectionChanged;
			if (e.NewValue != null)
				((INotifyCollectionChanged)e.NewValue).CollectionChanged += hands.OnCollectionChanged;
			hands.Redraw();
		}

		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Redraw();
		}

		/// <summary>
		/// A finger is enabled when it is enrolled and in EnabledFingers, and is marked by a thick
		/// border while it is in Applications.
		/// </summary>
		void Redraw()
		{
			for (byte n = 0; n < 10; ++n)
			{
				Border slot = mSlots[n];
				slot.IsEnabled = Contains(EnrolledFingers, n) && Contains(EnabledFingers, n);
				slot.Opacity = slot.IsEnabled ? 1 : 0.4;
				slot.AllowDrop = Contains(AllowDropFingers, n);
				slot.BorderThickness = new Thickness(IsMarked(n) ? 4 : 1);
				slot.ToolTip = ToolTips != null ? ToolTips[n] : null;
				mImages[n].Source = AppImages != null ? AppImages[n] : null;
			}
		}

		static bool Contains(ObservableCollection<byte> fingers, byte finger)
		{
			return fingers != null && fingers.Contains(finger);
		}

		bool IsMarked(byte finger)
		{
			return Contains(Applications, finger);
		}

		void Mark(byte finger, bool marked)
		{
			if (marked && !IsMarked(finger))
				Applications.Add(finger);
			else if (!marked)
				Applications.Remove(finger);
		}

		/// <summary>
		/// A click marks a free finger and unmarks a marked one before the preview event; a handler
		/// that sets Handled stops the change's second event.
		/// </summary>
		void OnFingerMouseUp(byte finger)
		{
			if (mPressedFinger != finger)
				return;
			mPressedFinger = -1;

			bool adding = !IsMarked(finger);
			Mark(finger, adding);
			RoutedPropertyChangedEventArgs<byte> preview = new RoutedPropertyChangedEventArgs<byte>(finger, finger);
			RoutedPropertyChangedEventHandler<byte> previewHandler = adding ? PreviewFingerAdded : PreviewFingerRemoved;
			if (previewHandler != null)
				previewHandler(this, preview);
			RoutedPropertyChangedEventHandler<byte> handler = adding ? FingerAdded : FingerRemoved;
			if (!preview.Handled && handler != null)
				handler(this, new RoutedPropertyChangedEventArgs<byte>(finger, finger));
		}

		/// <summary>
		/// A marked finger is dragged as an Unknown record whose mApplication holds the finger's
		/// digit at index 9. When another finger takes its list, it is moved: this finger is removed.
		/// </summary>
		void OnFingerMouseMove(byte finger, MouseEventArgs e)
		{
			if (mPressedFinger != finger || e.LeftButton != MouseButtonState.Pressed || !IsMarked(finger) ||
				!DragIcon.IsDragStarted(mPressPoint, e.GetPosition(this)))
				return;
			mPressedFinger = -1;

			ApplicationRecord record = new ApplicationRecord(ApplicationRecordType.Unknown);
			record.mApplication = "AppFinger" + finger.ToString();
			DataObject data = new DataObject();
			data.SetData("AppLaunchDnD", record);
			data.SetData("Visual", mSlots[finger]);
			data.SetData(DataFormats.Bitmap, AppImages[finger]);
			if (DragDrop.DoDragDrop(mSlots[finger], data, DragDropEffects.Move) == DragDropEffects.Move)
			{
				Mark(finger, false);
				if (FingerRemoved != null)
					FingerRemoved(this, new RoutedPropertyChangedEventArgs<byte>(finger, finger));
			}
		}

		/// <summary>
		/// A drop a handler takes is a move for a finger's drag, a copy for anything else.
		/// </summary>
		void OnFingerDrop(byte finger, DragEventArgs e)
		{
			DropType drop = new DropType();
			drop.sender = finger;
			drop.data = e.Data;
			RoutedPropertyChangedEventArgs<DropType> args = new RoutedPropertyChangedEventArgs<DropType>(drop, drop);
			if (DropFile != null)
				DropFile(this, args);

			if (!args.Handled)
				e.Effects = DragDropEffects.None;
			else if (e.AllowedEffects == DragDropEffects.Move)
				e.Effects = DragDropEffects.Move;
			else
				e.Effects = DragDropEffects.Copy;
			e.Handled = true;
		}
	}
}

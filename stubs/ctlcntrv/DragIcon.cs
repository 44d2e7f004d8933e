// Stand-in for the host's DragIcon control: a function that the user drags onto a finger, shown
// as its title with its description as tooltip.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QlClr;

namespace ControlCenter
{
	public class DragIcon : UserControl
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DragIcon));
		public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(DragIcon));

		bool mPressed = false;
		Point mPressPoint;

		/// <summary>
		/// The kind of record the icon's drag carries.
		/// </summary>
		public ApplicationRecordType RecordType { get; set; }
		public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
		public string Description { get { return (string)GetValue(DescriptionProperty); } set { SetValue(DescriptionProperty, value); } }

		public DragIcon()
		{
			TextBlock title = new TextBlock();
			title.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = this });
			Border frame = new Border();
			frame.Margin = new Thickness(4);
			frame.Padding = new Thickness(8);
			frame.Background = Brushes.White;
			frame.BorderBrush = Brushes.SteelBlue;
			frame.BorderThickness = new Thickness(1);
			frame.Child = title;
			Content = frame;
			SetBinding(ToolTipProperty, new Binding("Description") { Source = this });
		}

		/// <summary>
		/// True once the mouse has moved beyond the system's drag distance from where it was pressed.
		/// </summary>
		internal static bool IsDragStarted(Point pressed, Point now)
		{
			return Math.Abs(now.X - pressed.X) > SystemParameters.MinimumHorizontalDragDistance ||
				Math.Abs(now.Y - pressed.Y) > SystemParameters.MinimumVerticalDragDistance;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			mPressed = true;
			mPressPoint = e.GetPosition(this);
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			mPressed = false;
		}

		/// <summary>
		/// The drag carries a record of the icon's kind and title, and the icon's image.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!mPressed || e.LeftButton != MouseButtonState.Pressed || !IsDragStarted(mPressPoint, e.GetPosition(this)))
				return;
			mPressed = false;

			ApplicationRecord record = new ApplicationRecord(RecordType);
			record.mTitle = Title;
			DataObject data = new DataObject();
			data.SetData("AppLaunchDnD", record);
			data.SetData("Visual", this);
			data.SetData(DataFormats.Bitmap, RenderImage());
			DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
		}

		BitmapSource RenderImage()
		{
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				dc.DrawRectangle(new VisualBrush(this), null, new Rect(0, 0, ActualWidth, ActualHeight));
			}
			RenderTargetBitmap image = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight), 96, 96, PixelFormats.Pbgra32);
			image.Render(visual);
			return image;
		}
	}
}

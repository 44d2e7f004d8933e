// Stand-in for VistaBridge's stock icons, which it takes from the Windows shell: each icon here is
// a blank 32 by 32 placeholder.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace VistaBridge.UI
{
	public static class StockIcons
	{
		public static readonly BitmapSource Folder = CreateBlankIcon();
		public static readonly BitmapSource Application = CreateBlankIcon();

		static BitmapSource CreateBlankIcon()
		{
			BitmapSource icon = BitmapSource.Create(32, 32, 96, 96, PixelFormats.Pbgra32, null, new byte[32 * 32 * 4], 32 * 4);
			icon.Freeze();
			return icon;
		}
	}
}

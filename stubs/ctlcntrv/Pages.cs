// Stand-in for the host's page contract: the host shows a page through a PagePresenter and calls
// these members of the page.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ControlCenter
{
	public interface IPage
	{
		bool IsChangePossible(ref object page);
		string GetName();
		string GetDescription();
		Array GetLinks();
		BitmapSource GetIcon();
		void LinkFired(byte number);
		PagePresenter GetPresenter();
		double GetMaxHeight();
		double GetMaxWidth();
		string GetId();
		void OnActivated(IPage lastPage);
		bool WillActivate();
		void CustomAction(string param);
		bool IsAvailable();
	}

	public interface IPagePresenter
	{
	}

	public delegate void PagePresenterReleaseHandler(IPagePresenter pagePresenter);

	/// <summary>
	/// Shows its page, and tells the page when the host takes it away.
	/// </summary>
	public class PagePresenter : ContentControl, IPagePresenter
	{
		public event PagePresenterReleaseHandler OnRelease;

		public PagePresenter()
		{
			Unloaded += delegate
			{
				if (OnRelease != null)
					OnRelease(this);
			};
		}

		public IPage ChildPage
		{
			get { return Content as IPage; }
			set { Content = value; }
		}
	}
}

// Stand-in for the host's tree model and the tree that shows it.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace ControlCenter
{
	public class Stuff
	{
		ObservableCollection<Stuff> _moreStuff = new ObservableCollection<Stuff>();

		public string Name { get; set; }
		public ImageSource Icon { get; set; }
		public bool IsContainer { get; set; }
		public ObservableCollection<Stuff> MoreStuff { get { return _moreStuff; } }
	}

	public class EnhancedTree : TreeView
	{
	}
}

using System.Collections.ObjectModel;

namespace AlaunchAsm
{
	/// <summary>
	/// The records that AppList edits, one AppRecord control each.
	/// </summary>
	public class AppRecordsList : ObservableCollection<AppRecord>
	{
	}
}

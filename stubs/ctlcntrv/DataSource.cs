// Stand-in for the host's DataSource: what the host hands every page about the identified user
// and the host itself.
using QlClr;

namespace ControlCenter
{
	public class DataSource
	{
		User _identifiedUser;

		public DataSource(User identifiedUser)
		{
			_identifiedUser = identifiedUser;
		}

		public User IdentifiedUser { get { return _identifiedUser; } }

		/// <summary>
		/// The full version is bought; this stand-in holds no purchase, so it is never full.
		/// </summary>
		public bool IsFullVersion { get { return false; } }

		/// <summary>
		/// The text the host shows beside the page.
		/// </summary>
		public string Instructions { get; set; }

		/// <summary>
		/// The host's links, "/name|page/" each.
		/// </summary>
		public string Links { get; set; }

		/// <summary>
		/// The host's other pages are not part of this stand-in, so none is found.
		/// </summary>
		public IPage GetPage(string id)
		{
			return null;
		}
	}
}

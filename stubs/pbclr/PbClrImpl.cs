// Stand-in for the password bank's pbclr assembly: the user's web registrations, read from the
// file that the PBCLR_FILE setting names each time the root folder is asked for.
using System;
using System.Collections;
using System.IO;

namespace PasswordBankClr
{
	public class Registration
	{
		public string mName;
		public string mGuid;
	}

	public class WebRegistration : Registration
	{
	}

	public class RegistrationFolder
	{
		public string mName;
		public ArrayList mSubfolders = new ArrayList();
		public ArrayList mRegistrations = new ArrayList();
	}

	public class PbClrImpl
	{
		/// <summary>
		/// The stand-in holds one bank, so the passport chooses nothing.
		/// </summary>
		public void SetPassport(IntPtr passport)
		{
		}

		/// <summary>
		/// A line "[name]" starts a subfolder of the root; a line "name=guid" is a web registration
		/// of the subfolder above it, or of the root before any. Without the file the bank is empty.
		/// </summary>
		public RegistrationFolder GetRootFolder()
		{
			RegistrationFolder root = new RegistrationFolder();
			root.mName = "";
			RegistrationFolder folder = root;
			string path = Environment.GetEnvironmentVariable("PBCLR_FILE");
			if (path == null || !File.Exists(path))
				return root;

			foreach (string line in File.ReadAllLines(path))
			{
				string text = line.Trim();
				int equals = text.IndexOf('=');
				if (text.StartsWith("[") && text.EndsWith("]"))
				{
					folder = new RegistrationFolder();
					folder.mName = text.Substring(1, text.Length - 2);
					root.mSubfolders.Add(folder);
				}
				else if (equals > 0)
				{
					WebRegistration registration = new WebRegistration();
					registration.mName = text.Substring(0, equals).Trim();
					registration.mGuid = text.Substring(equals + 1).Trim();
					folder.mRegistrations.Add(registration);
				}
			}
			return root;
		}
	}
}

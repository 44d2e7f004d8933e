// Stand-in for the biometric framework's QlClr BioFrame and its fingerprint reader: one user,
// identified at start, whose enrolled fingers and hibernate support come from settings.
using System;
using System.Collections;
using System.Collections.Generic;

namespace QlClr
{
	public class BioFrame
	{
		static BioFrame mBioFrame;
		User mCurrentIdentifiedUser;

		public static BioFrame GetBioFrame()
		{
			if (mBioFrame == null)
				mBioFrame = new BioFrame();
			return mBioFrame;
		}

		BioFrame()
		{
			mCurrentIdentifiedUser = new User(Environment.UserName, Environment.GetEnvironmentVariable("BIOFRAME_ENROLLED_FINGERS"));
		}

		public User CurrentIdentifiedUser { get { return mCurrentIdentifiedUser; } }

		/// <summary>
		/// BIOFRAME_HIBERNATE_AVAILABLE=1 tells that this machine can hibernate.
		/// </summary>
		public bool IsHibernateAvailable { get { return Environment.GetEnvironmentVariable("BIOFRAME_HIBERNATE_AVAILABLE") == "1"; } }

		/// <summary>
		/// The edition's limits come with the licence, which this stand-in does not hold, so each
		/// one stays at the default that the caller gives.
		/// </summary>
		public uint GetLimitationNumber(string feature, string limitation, uint defaultValue)
		{
			return defaultValue;
		}
	}

	public class User
	{
		string mUserIdentity;
		List<uint> mEnrolledFingers = new List<uint>();
		Dictionary<uint, ArrayList> mApplications = new Dictionary<uint, ArrayList>();

		/// <summary>
		/// The enrolled fingers are finger numbers 0-9, separated by commas or spaces.
		/// </summary>
		public User(string userIdentity, string enrolledFingers)
		{
			mUserIdentity = userIdentity;
			foreach (string finger in (enrolledFingers ?? "").Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				mEnrolledFingers.Add(uint.Parse(finger));
			}
		}

		public string UserIdentity { get { return mUserIdentity; } }

		public List<uint> EnrolledFingers { get { return mEnrolledFingers; } }

		public Dictionary<uint, ArrayList> Applications
		{
			get { return mApplications; }
			set { mApplications = value; }
		}

		/// <summary>
		/// The reader's passport of the user; this stand-in has none to give.
		/// </summary>
		public IntPtr GetPassport()
		{
			return IntPtr.Zero;
		}
	}
}

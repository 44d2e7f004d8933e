// Stand-in for the biometric framework's QlClr application record: what a finger launches.
using System;

namespace QlClr
{
	/// <summary>
	/// The dialog's names and the page's names of one kind share one value.
	/// </summary>
	public enum ApplicationRecordType
	{
		Unknown,
		Standard,
		Registration,
		FunctionLogoff,
		FunctionSwitch,
		FunctionLock,
		FunctionShutDown,
		App = Standard,
		Web = Registration,
		Logoff = FunctionLogoff,
		ControlCenter = FunctionSwitch,
		Lock = FunctionLock,
		Hibernate = FunctionShutDown
	}

	[Serializable]
	public class ApplicationRecord
	{
		/// <summary>
		/// The most records one finger holds.
		/// </summary>
		public const int MaxRecords = 5;

		public ApplicationRecordType mRecordType;
		public string mTitle = "";
		public string mApplication = "";
		public string mParameters = "";
		public string mDirectory = "";
		public uint mModifiers;

		public ApplicationRecord(ApplicationRecordType type)
		{
			mRecordType = type;
		}
	}
}

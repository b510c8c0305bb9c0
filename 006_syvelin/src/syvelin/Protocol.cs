namespace syvelin
{
	/// <summary>
	/// Type of the value a frame carries. The order is the one of GarvoTix.ileEValue: every member
	/// up to Float travels inside the frame header, the others follow it.
	/// </summary>
	public enum EValue
	{
		UnKnown,
		Bool,
		Char,
		UChar,
		Short,
		UShort,
		Int,
		UInt,
		Long,
		ULong,
		Float,
		Double,
		CharString,
		BinaryData
	}

	/// <summary>
	/// Scope of a frame (4 bits). Read: a query; Write: a value written by a user or an app;
	/// Response: an answer or a value sent by a client; Physical: a change coming from the field;
	/// WriteVisual: a value a client sends as physical.
	/// </summary>
	public enum EProtocolDataFrameScope
	{
		Read = 0,
		Write = 1,
		Response = 2,
		Physical = 3,
		WriteVisual = 4
	}

	/// <summary>
	/// System parameters (ids between 1000000 and 1010000). Relation binds a command connection to
	/// its monitor connection; Login is the first frame of every connection (see TcpClient).
	/// </summary>
	public enum EEdenSystemParameters : uint
	{
		Relation = 1000001,
		Login = 1000002
	}

	public enum EError
	{
		NoError = 0,
		Failed,
		InvalidPointer,
		InvalidArgument,
		NotImplemented,
		StdError,
		Warning
	}

	public enum EPriorityLevel
	{
		Level_UnKnown = 0,
		Level_Info
	}
}

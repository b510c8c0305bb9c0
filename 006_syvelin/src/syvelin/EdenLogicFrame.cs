/*
 * Describes one Eden logic message. The constructors get the frame ID, message ID and raw command
 * text from EdenLogicProtocol, either for a new message or for a reply to a given mid, and stamp
 * the creation time. After construction only the status bitmask changes, through AddStatus, while
 * isExpired and isEnd are worked out on each read.
 */
using System;

namespace syvelin
{
	namespace Eden
	{
		public class EdenLogicFrame : IEdenLogicFrame
		{
			public string source {
				get { return this._source; }
			}
			public string rawCommand {
				get { return this._rawCommand; }
			}
			public string tag {
				get { return this._tag; }
			}
			public int fid {
				get { return this._fid; }	
			}
			public int mid {
				get { return this._mid; }
			}
			public int statusFlags {
				get { return this._statusFlags; }
			}
			public bool wantsReturn {
				get { return this._wantsReturn; }
			}
			public int msExpiringTime {
				get { return this._msExpiringTime; }
			}
			/// <summary>
			/// A limit of -1 means the frame never expires. Otherwise the elapsed milliseconds are
			/// truncated to int and must exceed the limit: with 25000, a frame at 25000.9 ms is
			/// still live and at 25001 ms it is expired.
			/// </summary>
			public bool isExpired {
				get
				{
					if(this._msExpiringTime == -1) { return false; }
					return (int)(DateTime.Now - this._start).TotalMilliseconds > this._msExpiringTime ? true : false;
				}
			}
			public bool isEnd {
				get { return (this._statusFlags & (int)EStatus.End) == (int)EStatus.End ? true : false; }
			}
			public DateTime startTime {
				get { return this._start; }
			}
			public override string ToString()
			{
				// Builds JSON-style text by concatenation without escaping, and raw_command is
				// inserted unquoted. The H in the start format gives the hour without a leading
				// zero, so that field is 10 or 11 characters long.
				return
				"{" +
					"\"src\":\"" + this._source + "\"" +
					",\"mid\":\"" + this._mid + "\"" +
					",\"fid\":\"" + this._fid + "\"" +
					",\"tag\":\"" + this._tag + "\"" +
					",\"start\":\"" + this._start.ToString("ddMMyyHmmss") + "\"" +
					",\"ms_expiring_time\":\"" + this._msExpiringTime + "\"" +
					",\"is_expired\":\"" + (this.isExpired ? "1" : "0") + "\"" +
					",\"flags\":\"" + this._statusFlags.ToString("X2") + "\"" +
					",\"wants_return\":\"" + (this._wantsReturn ? "1" : "0") + "\"" +
					",\"raw_command\":" + this._rawCommand +
				"}";
			}
			/// <summary>
			/// Flags only accumulate and nothing here clears them: after Sent and then Ack,
			/// _statusFlags is 5.
			/// </summary>
			public void AddStatus(EStatus eStatus)
			{
				this._statusFlags |= (int)eStatus;
			}
			public bool HasStatus(EStatus eStatus)
			{
				return (this._statusFlags & (int)eStatus) == (int)eStatus;
			}

			// Object Interface Members
			private string _source = "";
			private string _rawCommand = "";
			private int _mid = 0;
			private int _fid = 0;
			private bool _wantsReturn = false;
			private int _statusFlags = 0;
			private string _tag = "";
			private int _msExpiringTime = -1;
			/// <summary>
			/// Set when the object is created, which is the reference point for isExpired.
			/// </summary>
			private DateTime _start = DateTime.Now;
			// Constructor & Destructor & Memory Operators & Comparators
			public EdenLogicFrame(string strCommand, string jsonArgs, bool wantsReturn, string tag, int msExpiringTime)
			{
				this._source = EdenLogicProtocol.name;
				this._tag = tag;
				this._wantsReturn = wantsReturn;
				this._msExpiringTime = msExpiringTime;
				EdenLogicProtocol.BuildMessage(strCommand, jsonArgs, out this._fid, out this._mid, out this._rawCommand);
			}
			/// <summary>
			/// Reply constructor: the caller supplies the mid being answered, no new mid is
			/// generated, and wantsReturn is always false.
			/// </summary>
			public EdenLogicFrame(int mid, string strCommand, string jsonArgs, string tag, int msExpiringTime)
			{
				this._source = EdenLogicProtocol.name;
				this._tag = tag;
				this._wantsReturn = false;
				this._msExpiringTime = msExpiringTime;
				EdenLogicProtocol.BuildMessageReturn(strCommand, jsonArgs, mid, out this._fid, out this._rawCommand);
			}

			/// <summary>
			/// Each status is one bit, so several can be held at once in _statusFlags.
			/// </summary>
			public enum EStatus : int
			{
				Empty = 0,
				Sent = 1 << 0,
				Echo = 1 << 1,
				Ack = 1 << 2,
				End = 1 << 3
			}
		}
	}
}

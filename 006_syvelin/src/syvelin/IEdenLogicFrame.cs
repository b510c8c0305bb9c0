using System;

namespace syvelin
{
	namespace Eden
	{
		/// <summary>
		/// The public members of EdenLogicFrame.
		/// </summary>
		public interface IEdenLogicFrame
		{
			string source { get; }
			string rawCommand { get; }
			string tag { get; }
			int fid { get; }
			int mid { get; }
			int statusFlags { get; }
			bool wantsReturn { get; }
			int msExpiringTime { get; }
			bool isExpired { get; }
			bool isEnd { get; }
			DateTime startTime { get; }
		}
	}
}

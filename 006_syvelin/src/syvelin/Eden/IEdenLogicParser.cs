/*
 * Declares a parser that builds frames from an id, a command name and JSON arguments, either as
 * new messages or as returns that also take a mid.
 */
using System;


namespace syvelin.Eden
{
	public interface IEdenLogicParser
	{
		IEdenLogicFrame	BuildMessage(uint id,string strCmdName,string jsonArgs,bool bWantsReturn=false, string tag="", int msExpiringTime=0 );
		IEdenLogicFrame BuildMessageReturn(uint id,int mid,string strCmdName,string jsonArgs, string tag="", int msExpiringTime=0 );
		
		void ClearAllMessages();
		
		Int32			framesCount					{get;}
		String			version						{get;}
		int				msExpiringFrameTime			{get; set;}

	}
}

using System;
using System.Collections.Generic;

namespace syvelin.Eden
{
	public delegate void PtrEveClientInfo(EveClient sender, TcpClient.EState eState, string strInfo);
	public delegate void PtrEveClientReconnect(EveClient sender);
	public delegate void PtrEveClientScene(EveClient sender);
	public delegate void PtrEveClientSceneLoading(EveClient sender, TcpClientEve.IDownloadConfiguration iDownload);
	public delegate void PtrJalrovexCom(EveClient sender, string data);

	public delegate void SceneRecorderEvent(ESceneRecorderState eState);

	public enum ESceneRecorderState
	{
		Unknown,
		Stop,
		Play,
		StopAndSave,
		Recording
	}

	public enum ESceneRecorderPlayMode
	{
		Unknown,
		Normal,
		Sunrise,
		Sunset
	}

	/// <summary>
	/// The public members of EveEvent.
	/// </summary>
	public interface IEveEvent
	{
		EveEvent.EType eType { get; }
		DateTime dateTime { get; }
		EveEventCompleted eventCompleted { get; }
		EveEventError eventError { get; }
		EveEventFrame eventFrame { get; }
		EveEventDownloadConfiguration eventDownloadConfiguration { get; }
		EveEventReconnect eventReconnect { get; }
		EveEventFound eventFound { get; }
	}

	/// <summary>
	/// The public members of EdenEvent (the older copy of EveEvent).
	/// </summary>
	public interface IEdenEvent
	{
		EdenEvent.EType eType { get; }
		DateTime dateTime { get; }
		EdenEventCompleted eventCompleted { get; }
		EdenEventError eventError { get; }
		EdenEventFrame eventFrame { get; }
		EdenEventDownloadConfiguration eventDownloadConfiguration { get; }
		EdenEventReconnect eventReconnect { get; }
	}

	/// <summary>
	/// The public members of EdenLogic.
	/// </summary>
	public interface IEdenLogic
	{
		void AddReference(uint reference);
		void RemoveReference(uint reference);
		void ClearAllMessages();
		void ClearAllParameters();
		IEdenLogicFrame SendMessage(uint id, string strCmdName, string jsonArgs, bool bWantsReturn = false, string tag = "", int msExpiringFrameTime = 0);
		int framesCount { get; }
		EdenLogicParser.PtrOnAckMessageCallback onAckCallback { get; set; }
		EdenLogicParser.PtrOnCommandCallback onCommandCallback { get; set; }
		void Parse(IFrame iFrame);
	}

	/// <summary>
	/// A callback set registered on a logic reference (EdenLogicController.AddReference).
	/// </summary>
	public interface IEdenLogicCommandsCallback
	{
		string typeName { get; }
		void CallbackRead(uint parameterID, uint referenceID);
		void CallbackCommand(IEdenLogicFrame source, string senderCommand, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs);
		void CallbackAck(IEdenLogicFrame source, uint parameterID, uint referenceID, string strCommandType, JSONNode jsonArgs);
	}

	/// <summary>
	/// The public members of SceneRecorder.
	/// </summary>
	public interface ISceneRecorder
	{
		SceneRecorderEvent onRecordingStateChange { get; set; }
		bool isRecording { get; }
		string pid { get; }
		ESceneRecorderPlayMode playMode { get; set; }
		void Start(string pid);
		void Stop();
		void Add(string uid, string strValue, bool bOverwriteLastValue = false, int duration = -1);
		string ToLogicString();
		void Clear();
		void Abort();
	}

	/// <summary>
	/// The public members of TcpClientEveConnector.
	/// </summary>
	public interface ITcpClientEveConnector
	{
		TcpClientEveConnector.ICloudEveInfo cloudEveInfoResponse { get; }
		TcpClientEveConnector.PtrOnCloudEveInfoCallback onCloudEveInfoCallback { get; set; }
		string eveConnectionResponse { get; }
		TcpClientEveConnector.PtrOnEveConnectionCallback onEveConnectionCallback { get; set; }
		void QueryCloudEveInfoAsync(string serial);
		void CancelCloudEveInfoAsync();
		bool WaitCloudEveInfoResponse(int ms = 5000);
		TcpClientEveConnector.ICloudEveInfo DequeueCloudEvent();
		void QueryEveConnectionAddressAsync(string user, string password, ushort port, IList<string> addressess, System.Net.Sockets.AddressFamily addressFamily = System.Net.Sockets.AddressFamily.InterNetwork, string licenseID = "");
		void CancelEveConnectionAddressAsync();
		bool WaitEveConnectionAddressResponse(int ms = 5000);
		string DequeueEveConnectionEvent();
		void CancelAsync();
	}

	/// <summary>
	/// The public members of EveClient.
	/// </summary>
	public interface IEveClientController
	{
		IEveCommands commands { get; }
		IEdenLogic logic { get; }
		SceneGraph.Scene scene { get; }
		bool autoResolveIp { get; set; }
		bool syncDb { get; set; }
		ushort maxFramesPerUpdate { get; }
		string connectionName { get; }
		string urlServer { get; }
		string localDb { get; }
		string logicName { get; }
		int logicFramesCount { get; }
		string hostAddress { get; }
		string userName { get; }
		string userPassword { get; }
		string localAddress { get; }
		string remoteAddress { get; }
		string currentAddress { get; }
		string licenseID { get; }
		bool isReady { get; }
		bool isIpV6 { get; }
		string serverName { get; }
		string serverSerial { get; }
		string serverVersion { get; }
		string serverTimeStamp { get; }
		string serverDbMd5 { get; }
		string clientDbMd5 { get; }
		string clientWorkingDirectory { get; }
		EPriorityLevel clientPriority { get; }
		PtrEveClientInfo onInfoCallback { get; set; }
		PtrEveClientInfo onErrorCallback { get; set; }
		PtrEveClientReconnect onReconnectCallback { get; set; }
		PtrEveClientSceneLoading onSceneLoadingCallback { get; set; }
		PtrEveClientScene onSceneReadyCallback { get; set; }
		PtrJalrovexCom onJalrovexComCallback { get; set; }
		void GetJalrovexServerData(string strServerSerial);
		void QueryAllParametersValue();
		void QueryParametesValue(List<string> aUid);
		void DispatchNodeValue(SceneGraph.Base oNode);
		void DispatchTimer(SceneWeekTimer oTimer);
		void Start(string strHost, UInt16 usPort, string strUserName, string strPassword, string strName = "Connection Name");
		void Stop();
		void Pause(bool bPause);
		void QueryLogicParameter(SceneGraph.Base oNode);
	}
}

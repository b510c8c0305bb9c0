/*
 * Enumerates named commands with fixed integer values.
 */
namespace syvelin
{
	public enum EEveCommand
	{
		/// <summary>
		/// Values are explicit and run without gaps from 1010001 to 1010036 in declaration order; a
		/// member added after the last one without a value would get 1010037, and renumbering any
		/// member changes the integer it converts to.
		/// </summary>
		CmdQueryParametersUID = 1010001,
		CmdQueryParameterConfiguration = 1010002,
		CmdSystemReload = 1010003,
		CmdQueryParameterUIConfiguration = 1010004,
		CmdQueryUserUI = 1010005,
		CmdQueryDownloadConfiguration = 1010006,
		CmdQueryDbMd5 = 1010007,
		CmdQueryDbMaxSize = 1010008,
		CmdQueryClientLevel = 1010009,
		CmdQueryFolderDelete = 1010010,
		CmdQueryFolderCreate = 1010011,
		CmdQueryFileDelete = 1010012,
		CmdQueryFileCreate = 1010013,
		CmdQueryFileAppendData = 1010014,
		CmdQueryFileMd5 = 1010015,
		CmdQueryDbChange = 1010016,
		CmdQueryServerSerial = 1010017,
		CmdQueryParameterReady = 1010018,
		CmdQueryClientsCount = 1010019,
		CmdNewClientConnected = 1010020,
		CmdQueryServerTimeStamp = 1010021,
		CmdEdenMessage = 1010022,
		CmdQueryParameterSettings = 1010023,
		CmdQueryExecuteCommandLine = 1010024,
		CmdBroadcastData = 1010025,
		CmdQueryFileSize = 1010026,
		CmdQueryFileData = 1010027,
		CmdQueryServerVersion = 1010028,
		CmdQueryParameterCustomData = 1010029,
		CmdEdenRawBusMessage = 1010030,
		CmdRuntimeChange = 1010031,
		CmdQueryServerLicenseID = 1010032,
		CmdQuantumFrame = 1010033,
		CmdQueryUserProjectJson = 1010034,
		CmdEdenLogClients = 1010035,
		CmdQueryServerName = 1010036,
	}
}

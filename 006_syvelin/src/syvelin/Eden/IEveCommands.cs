using System;
using System.Net.Sockets;

namespace syvelin.Eden
{
	/// <summary>
	/// Most methods correspond to an EEveCommand code. They all return void, so no result comes
	/// back from the call itself.
	/// </summary>
	public interface IEveCommands
	{
		/// <summary>
		/// AddFrameToQueue
		/// gestione avanzata
		/// </summary>
		void	AddFrameToQueue						( IFrame iFrame );

		/// <summary>
		/// QueryParametersUID
		/// Recupera tutti i parametri del server, serve al client per verificare la versione della configurazione upd
		/// </summary>
		void	QueryParametersUID					( );
		/// <summary>
		/// QueryParameterValue
		/// gestisce un parametro da parte del client
		/// </summary>
		void	QueryParameterValue					( uint uid );
		/// <summary>
		/// QueryParameterConfiguration
		/// parametri di configurazion (preload)
		/// viene richiamato in preload
		/// </summary>
		void	QueryParameterConfiguration			( uint uid );
		/// <summary>
		/// QueryParameterUIConfiguration
		/// parametri grafici di default
		/// </summary>
		void	QueryParameterUIConfiguration		( uint uid );
		/// <summary>
		/// QueryParameterSettings
		/// preferenze utente gestite dal server
		/// </summary>
		void	QueryParameterSettings				( uint uid );
		
		/// <summary>
		/// QueryUserUI
		/// recupera i parametri grafici dell'utente
		/// </summary>
		void	QueryUserUI							( String strUserName="" );
		/// <summary>
		/// QuerySendUserUI
		/// carica segli iparametri grafici dell'utente
		/// </summary>
		void	QuerySendUserUI						( String strUserName, String strXMLUI );
		/// <summary>
		/// QueryDbMd5
		/// </summary>
		void	QueryDbMd5							( );
		/// <summary>
		/// QueryDbMaxSize
		/// </summary>
		void	QueryDbMaxSize						( );
		/// <summary>
		/// QueryClientLevel
		/// recupera il livello di accesso all server
		/// </summary>
		void	QueryClientLevel					( );
		/// <summary>
		/// QueryFolderCreate
		/// crea cartella
		/// </summary>
		void	QueryFolderCreate					( String strFolder );
		/// <summary>
		/// QueryFolderDelete
		/// cancella cartella
		/// </summary>
		void	QueryFolderDelete					( String strFolder );
		/// <summary>
		/// QueryFileCreate
		/// crea file
		/// </summary>
		void	QueryFileCreate						( String strFile );
		/// <summary>
		/// QueryFileDelete
		/// cancella file
		/// </summary>
		void	QueryFileDelete						( String strFile );
		/// <summary>
		/// QueryFileMd5
		/// </summary>
		void	QueryFileMd5						( String strFile );

		/// <summary>
		/// Controlla se la configurazione è la stessa
		/// </summary>
		void	QueryDbChange						( String strMd5ServerFile,String strServerFile);

		/// <summary>
		/// QueryServerSerial
		/// recupera la licenza del server
		/// </summary>
		void	QueryServerSerial					();
		/// <summary>
		/// QueryServerLicenseID
		/// </summary>
		void	QueryServerLicenseID				();
		/// <summary>
		/// QueryServerVersion
		/// </summary>
		void	QueryServerVersion					();

		
		
		/// <summary>
		/// CmdQueryParameterReady
		/// </summary>
		void	QueryParameterReady					(uint uid);
		
		
		/// <summary>
		/// CmdQueryClientsCount
		/// </summary>
		void	QueryClientsCount					();
		
		/// <summary>
		/// Sends CmdQueryServerTimeStamp.
		/// </summary>
		void	QueryServerTimeStamp				();
		
		/// <summary>
		/// Sends CmdQueryExecuteCommandLine with strCommand as its argument.
		/// </summary>
		void	QueryExecuteCommandLine				( String strCommand );
		
		/// <summary>
		/// offset and blockSize are Int32, so the position within a file is limited to
		/// Int32.MaxValue bytes, about 2 GiB.
		/// </summary>
		void	QueryFileAppendData					( String strDestinationFile,String strSourceFile, Int32 offset, Int32 blockSize );
		
		void	QueryFileSize						( String strSourceFile );

		
		/// <summary>
		/// The default is 32 characters, the length of a hex MD5 string.
		/// </summary>
		void	QueryDownloadConfiguration			( String strFileDestination,String strMd5Configuration="00000000000000000000000000000000" );
		
		/// <summary>
		/// The default block size is 1024*512 = 524288 bytes (512 KiB).
		/// </summary>
		void	QueryUploadConfiguration			(	String strFileSource,
														Int32 blockSize=1024*512 );

		/// <summary>
		/// QueryEnableRawBusMessage
		/// rimanda tutti i messaggi eden come rawdata byte[]
		/// </summary>
		void	QueryEnableRawBusMessage			();
		
		/// <summary>
		/// QueryUserProjectJson
		/// massaggio privato con il quale si seleziona lo stile di progetto da caricare
		/// </summary>
		void	QueryUserProjectJson				( String strUserName );
		
		


		/// <summary>
		/// CmdQueryServerName
		/// </summary>
		void	QueryServerName						( );

		
		
		///gestione diretta
		
		/// <summary>
		/// SendBroadcastMessage
		/// inviato da un client a tutti gli altri
		/// </summary>
		void	SendBroadcastMessage				( String strMessage, EPriorityLevel eLevel );
		
		/// <summary>
		/// SendBroadcastData pairs with CmdBroadcastData. SendEnableRawBusMessage can switch raw
		/// bus messages on or off, while QueryEnableRawBusMessage takes no argument.
		/// </summary>
		void	SendBroadcastData					( String strData );
		void	SendEnableRawBusMessage				( bool bEnable );


		/// <summary>
		/// Sends an already built frame. The typed variants below take a uid and a bPhysical flag
		/// that defaults to false.
		/// </summary>
		void	SendParameterValueAsFrame			( IFrame iFrame );

		/// <summary>
		/// invia i dati ad un parametro per id
		/// </summary>
		void	SendParameterValueAsByte			( uint uid,byte	val, bool bPhysical=false );
		/// <summary>
		/// invia i dati ad un parametro per id
		/// </summary>
		void	SendParameterValueAsFloat			( uint uid,float val, bool bPhysical=false  );
		/// <summary>
		/// invia i dati ad un parametro per id
		/// </summary>
		void	SendParameterValueAsUint			( uint uid,uint val, bool bPhysical=false  );
		/// <summary>
		/// invia i dati ad un parametro per id
		/// </summary>
		void	SendParameterValueAsString			( uint uid,String val, bool bPhysical=false );
		/// <summary>
		/// invia i dati ad un parametro per id
		/// </summary>
		void	SendParameterValueAsArray			( uint uid,byte[] val, bool bPhysical=false );

		/// <summary>
		/// invia quantumframe come messaggio eden
		/// </summary>
		void	SendQuantumFrame					( byte[] data, bool bPhysical=false  );
	}

}

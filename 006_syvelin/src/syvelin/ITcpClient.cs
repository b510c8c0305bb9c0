/*
 * Exposes read-only details of a TCP connection: its type and state, credentials, target host and
 * port, connection uid, local and remote endpoints and address family.
 */
using System;
using System.Net.Sockets;


namespace syvelin
{
	public interface ITcpClient
	{
		TcpClient.EType		type			{get;}
		String				user			{get;}
		String				password		{get;}
		String				host			{get;}
		UInt16				port			{get;}
		TcpClient.EState	state			{get;}
		uint				uid				{get;}//id della connessione
		
		String				localAddress	{get;}
		UInt16				localPort		{get;}

		String				remoteAddress	{get;}
		UInt16				remotePort		{get;}

		
		System.Net.Sockets.AddressFamily	addressFamily	{get;}

	}
}

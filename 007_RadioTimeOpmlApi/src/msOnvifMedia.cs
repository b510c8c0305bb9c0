/*
 * Builds ONVIF Media service SOAP requests by appending a Body and a closing Envelope tag to a
 * caller-supplied header, and sends them through msOnvifHttpRequest. Most calls go to the given
 * address plus "/Media". GetSnapshotUri instead targets the camera's IP. Some methods return the
 * raw response text, while GetStreamUri(string) and GetSnapshotUri pull a single Uri value out of
 * the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class msOnvifMedia
{
	msOnvifCamera _camera;

	/// <summary>
	/// Expected to hold the opening Envelope and header markup; every request appends its Body and
	/// "&lt;/SOAP-ENV:Envelope&gt;" to it.
	/// </summary>
	string header;
	msOnvifHttpRequest hr;
	string url;
	

	public msOnvifMedia(string header, string address, msOnvifCamera _camera)
	{
		this._camera = _camera;
		this.url = address + "/Media";
		this.header = header;
		this.hr = new msOnvifHttpRequest();
	}

	public string GetStreamUri()
	{
		string ret = hr.Request("POST", this.header + "<ns1:Body><ns0:GetStreamUri><ns0:StreamSetup/><ns0:ProfileToken/></ns0:GetStreamUri></ns1:Body></SOAP-ENV:Envelope>", this.url);
		return ret;
	}

	public string GetProfiles()
	{


		string ret = hr.Request("POST", this.header + "<ns1:Body><GetProfiles xmlns=\"http://www.onvif.org/ver10/media/wsdl\"/></ns1:Body></SOAP-ENV:Envelope>", this.url);
		return ret;
	}

	public string GetProfile(string Profile)
	{

		// The profile token is inserted into the XML as is.
		string ret = hr.Request("POST", this.header + "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><GetProfile xmlns=\"http://www.onvif.org/ver10/media/wsdl\"><ProfileToken>" + Profile + "</ProfileToken></GetProfile></s:Body></SOAP-ENV:Envelope>", this.url);

		return ret;
	}

	public string GetStreamUri(string Profile)
	{
		string ret = hr.Request("POST", this.header + "<s:Body xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><GetStreamUri xmlns=\"http://www.onvif.org/ver10/media/wsdl\"><ProfileToken>" + Profile + "</ProfileToken></GetStreamUri></s:Body></SOAP-ENV:Envelope>", this.url);

		// Walks Body, GetStreamUriResponse, MediaUri and Uri, matching node names by substring, so
		// namespace prefixes do not matter. An empty or failed response leaves nothing to parse
		// here.
		NanoXMLDocument document = new NanoXMLDocument(ret);
		IEnumerable<NanoXMLNode> list = document.RootNode.SubNodes;
		string Body = GetField(list, "Body");

		list = document.RootNode[Body].SubNodes;
		string GetStreamUriResponse = GetField(list, "GetStreamUriResponse");

		list = document.RootNode[Body][GetStreamUriResponse].SubNodes;
		string MediaUri = GetField(list, "MediaUri");

		list = document.RootNode[Body][GetStreamUriResponse][MediaUri].SubNodes;
		string Uri = GetField(list, "Uri");

		string StreamUri = document.RootNode[Body][GetStreamUriResponse][MediaUri][Uri].Value;

		return StreamUri;

	}

	/// <summary>
	/// Returns the full name of the last node whose name contains the field text, or null if none
	/// does.
	/// </summary>
	private string GetField(IEnumerable<NanoXMLNode> list, string field)
	{
		string str = null;

		foreach (NanoXMLNode item in list)
		{
			if (item.Name.ToString().Contains(field))
			{
				str = item.Name.ToString();
			}
		}

		return str;
	}

	public string GetSnapshotUri()
	{
		string ret = "";
		if(_camera != null)
		{
			string GetSnapshotUriResponse = hr.Request("POST", this.header + "<ns1:Body><ns0:GetSnapshotUri><ns0:ProfileToken/></ns0:GetSnapshotUri></ns1:Body></SOAP-ENV:Envelope>", "http://" + _camera.IP + "/onvif/Media");

			// Buscamos el Snapshot
			if (!string.IsNullOrEmpty(GetSnapshotUriResponse))
			{
				try
				{
					NanoXMLDocument document = new NanoXMLDocument(GetSnapshotUriResponse);

					// Unlike GetStreamUri, this matching uses exact prefixed names ("env:Body",
					// "trt:…", "tt:Uri"), so a reply with other prefixes yields an empty string.
					foreach (NanoXMLNode node in document.RootNode["env:Body"].SubNodes)
					{
						// GetSnapshotUriResponse
						if (node.Name == "trt:GetSnapshotUriResponse")
						{
							foreach (NanoXMLNode node2 in node.SubNodes)
							{
								// MediaUri
								if (node2.Name == "trt:MediaUri")
								{
									foreach (NanoXMLNode node3 in node2.SubNodes)
									{
										// Uri
										if (node3.Name == "tt:Uri")
										{
											ret = node3.Value;
										}
									}
								}
							}
						}
					}
				}
				catch (Exception)
				{
					ret = ""; // Assume there a nil getsnapshot uri from soap
				}
			}
		}

		// Retornamos el Snapshot Uri

		return ret;

	}
}

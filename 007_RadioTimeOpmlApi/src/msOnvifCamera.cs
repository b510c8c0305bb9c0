/*
 * Wraps one ONVIF camera by name and IP and reaches it through PTZ and media helpers that exist
 * only after InitUsernamePassword supplies credentials. Each helper receives a WS-Security SOAP
 * header, built from the stored username and password with a password digest, fixed at the moment
 * the helper is created. Move, Stop and Zoom do nothing until then. GetProfiles and GetCameraJSON
 * use the media helper directly, so they need credentials first. Both query methods parse the
 * GetProfiles XML with NanoXML and assemble JSON by string concatenation.
 */
using System;
using fastJSON;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

public class msOnvifCamera
{
	private string _name		= "";
	private string _ip 			= "";
	
	//
	//	REGISTRATION DATA
	//
	private string _username 	= "";
	private string _password 	= "";
	
	//
	//	REGISTRATION ONVIF EVENTS
	//
	private msOnvifPTZ _ptz 	= null;
	private msOnvifMedia _media	= null;
	
	public msOnvifCamera(string name, string ip)
	{
		_name 					= name;
		_ip 					= ip;
	}
	
	public string Name
	{
		get { return _name; }
	}
	 
	public string IP
	{
		get { return _ip; }
	}
	
	/// <summary>
	/// Produces {"camera":{"ip":...,"name":...}} by plain concatenation of the two stored fields.
	/// </summary>
	public string Serialize()
	{
		return "{\"camera\":{\"ip\":\"" + _ip + "\"," +  
			   	"\"name\":\"" + _name + "\"" + "}" + "}"; 
	} 
	 
	public void Move(EmsPTZDirection direction)
	{
		if (_ptz != null)
		{
			_ptz.ContinuousMove(direction);
		}
	}
	public void Stop()
	{
		if (_ptz != null)
		{
			_ptz.StopMove();
		}
	}
	public void Zoom(int zoom)
	{
		if (_ptz != null)
		{
			_ptz.Zoom(zoom);
		}
	}
	
	public string GetConfigurations()
	{
		if (_ptz != null)
		{
			_ptz.GetConfiguration();
		}
		return "";
	}
	
	/// <summary>
	/// Both values must be non-empty; otherwise nothing changes and the helpers keep their previous
	/// state or stay null. CalculateHeader runs once per helper, so each helper gets its own
	/// timestamp and nonce.
	/// </summary>
	public void InitUsernamePassword(string username, string password)
	{
		if ((!String.IsNullOrEmpty(username))&&(!String.IsNullOrEmpty(password)))
		{
			_username 	= username;
			_password 	= password;
			
			if (_ptz != null)
			{
				_ptz = null;
			}
			_ptz 		= new msOnvifPTZ(CalculateHeader(), _ip);
			_media		= new msOnvifMedia(CalculateHeader(), "http://" + _ip + "/onvif", this);
		}
	}
	
	/// <summary>
	/// Follows the WS-Security UsernameToken PasswordDigest scheme, digest = Base64(SHA1(nonce +
	/// created + password)). Here the nonce bytes are the UTF-8 text of the lowercase MD5 hex of
	/// the timestamp. The same bytes are Base64-encoded into the Nonce element, so both ends hash
	/// identical input.
	/// </summary>
	private string CalculateHeader()
	{
 		MD5 md5 			= MD5.Create();
		SHA1 sha1 			= new SHA1CryptoServiceProvider();

		// Created time in UTC, in sortable yyyy-MM-ddTHH:mm:ss form with a Z suffix.
		string timeStamp 	= DateTime.UtcNow.ToString("s") + "Z";
		
		string mdString 	= BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(timeStamp))).Replace("-", "").ToLower();
		string nounce 		= Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(mdString));
		string hash 		= Convert.ToBase64String(sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(mdString + timeStamp + _password)));
		
		// Returns the XML declaration, the opening Envelope tag and a complete Header; the
		// Envelope is left open, so a Body and closing tag must be appended to it.
		String header = "<?xml version =\"1.0\" encoding=\"UTF-8\"?><SOAP-ENV:Envelope xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\" xmlns:wsu=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd\" xmlns:ns0=\"http://www.onvif.org/ver10/device/wsdl\" xmlns:ns1=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:SOAP-ENV=\"http://www.w3.org/2003/05/soap-envelope\"><SOAP-ENV:Header><wsse:Security mustUnderstand=\"true\"><wsse:UsernameToken><wsse:Username>" + 
								_username + "</wsse:Username><wsse:Password Type=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordDigest\">" + 
								hash + "</wsse:Password><wsse:Nonce EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\">" +
								nounce + "</wsse:Nonce><wsu:Created>" + timeStamp + "</wsu:Created></wsse:UsernameToken></wsse:Security></SOAP-ENV:Header>";
		return header;
	}
	
	/// <summary>
	/// Requires InitUsernamePassword first, since _media is used without a check. Emits
	/// {"profiles":[...]} with one object per child of GetProfilesResponse, plus a snapshotUrl
	/// field when the media helper returns a non-empty one.
	/// </summary>
	public string GetProfiles()
	{
		string response = "{ \"profiles\":["; 
		
		List<string> profiles = new List<string>();
		
		string profilesXML 		= _media.GetProfiles();
		
		NanoXMLDocument initD 	= new NanoXMLDocument(profilesXML);
		// Finds Body and the response by their literal env: and trt: prefixes, whereas
		// GetCameraJSON matches names by substring.
		NanoXMLNode root		= initD.RootNode["env:Body"]["trt:GetProfilesResponse"];

		String snapshotUri		= "";

		foreach(NanoXMLNode xmlN in root.SubNodes)
		{
			String height 			= "N/A";
			String width 			= "N/A";
			String profileToken 	= "";
			String profileType 		= "N/A";
			String encoder			= "N/A";
			
			foreach(NanoXMLAttribute attr in xmlN.Attributes)
			{
				if (attr.Name == "token")
				{
					profileToken 	= attr.Value;
				}
			}
			
			// Details are read only for children that carry a token attribute; a child without one
			// still yields an entry with an empty name and N/A details.
			if (!String.IsNullOrEmpty(profileToken))
			{
				foreach(NanoXMLNode nodeValue in xmlN.SubNodes)
				{
					if(nodeValue.Name == "tt:Name")
					{
						profileType = nodeValue.Value;
					}
					if (nodeValue.Name == "tt:VideoEncoderConfiguration")
					{
						foreach(NanoXMLNode nodeVideoEncoderConfig in nodeValue.SubNodes)
						{
							if (nodeVideoEncoderConfig.Name == "tt:Encoding")
							{
								encoder = nodeVideoEncoderConfig.Value;
							}
							if (nodeVideoEncoderConfig.Name == "tt:Resolution")
							{
								foreach(NanoXMLNode resX in nodeVideoEncoderConfig.SubNodes)
								{
									if (resX.Name == "tt:Height")
									{
										height = resX.Value;
									}
									if(resX.Name == "tt:Width")
									{
										width = resX.Value;
									}
								}
							}
						}
					}
				}
			}
			// An element that is present but empty would overwrite the N/A default with an empty
			// string, so these checks put N/A back.
			if (String.IsNullOrEmpty(width))
			{
				width = "N/A";
			}
			if (String.IsNullOrEmpty(height))
			{
				height = "N/A";
			}
			if (String.IsNullOrEmpty(profileType))
			{
				profileType = "N/A";
			}
			if (String.IsNullOrEmpty(encoder))
			{
				encoder = "N/A";
			}
			// Each entry also calls GetStreamUri with the profile token and ends with a comma.
			response += "{\"name\":\"" + profileToken 					+ "\","
						 + "\"url\":\"" 	+ _media.GetStreamUri(profileToken) 	+ "\"," 
						 + "\"width\":\"" 	+ width 								+ "\"," 
						 + "\"height\":\"" 	+ height 								+ "\","
						 + "\"profileType\":\"" + profileType 						+ "\","
			 		     + "\"videoEncoder\":\"" + encoder	 						+ "\""
			 			 + "},"; 
			
			profiles.Add(profileToken);
		}
		// profiles gets one item per entry, so a non-zero count means a trailing comma exists; two
		// profiles give "{..},{..}," and the last character is dropped.
		if (profiles.Count > 0)
		{
			response 		= response.Substring(0, response.Length - 1);
		}
		
		snapshotUri 			= _media.GetSnapshotUri();
		
		if (!String.IsNullOrEmpty(snapshotUri))
		{
			response 		+= "],\"snapshotUrl\":\"" + snapshotUri + "\"}";	
		}
		else
		{
			response 		+= "]}";	
		}
		return response;
	}
	
	/// <summary>
	/// Returns the full name of the last node whose name contains field, or null when none does, so
	/// a node can be found without knowing its namespace prefix.
	/// </summary>
	private string GetField(IEnumerable<NanoXMLNode> list, string field)
	{
		string response = null;
		foreach (var node in list)
		{
			if (node.Name.ToString().Contains(field))
			{
				response = node.Name.ToString();
			}
		}
		return response;
	}
	
	/// <summary>
	/// Builds {"ip":...,"name":...,"profiles":[...]}, pairing each profile token with its stream
	/// URI from the media helper; like GetProfiles, it needs credentials set first.
	/// </summary>
	public string GetCameraJSON()
	{
		List<string> profiles 		= new List<string>();
		
		string profilesXML 			= _media.GetProfiles();
		
		string profilesXML2 		= _media.GetProfiles();
		NanoXMLDocument initD1 		= new NanoXMLDocument(profilesXML2);
		
		// Resolves the Body and GetProfilesResponse names by substring, so any namespace prefix is
		// accepted.
		string firstKey				= GetField(initD1.RootNode.SubNodes, "Body");
		string secondKey			= GetField(initD1.RootNode[firstKey].SubNodes, "GetProfilesResponse");
		
		NanoXMLNode root			= initD1.RootNode[firstKey][secondKey];
		
		List<NanoXMLAttribute> attributes = null;
		
		List<NanoXMLNode> list 		= root.SubNodes.ToList();
		for (int n = 0; n < list.Count; n++ )
		{
			attributes = list[n].Attributes.ToList();
			foreach(NanoXMLAttribute attr in attributes)
			{
				// Every token attribute of every child is collected, including several on one
				// node.
				if (attr.Name == "token") profiles.Add(attr.Value);
			}
		}

		string json 				= "{\"ip\":\"" + _ip + "\",\"name\":\"" + _name + "\",\"profiles\":[{";

		foreach(string p in profiles)
		{
			json += "\"" + p + "\":"; 
			json += "\"" + _media.GetStreamUri(p) + "\"," ;
			json += "},{";	
		}	

		json 						= json.Substring(0, json.Length - 2);
		
		json 						+= "]}"; 

		return json;
	}
	
}

/*
 * Wraps a reservation web service's REST API for one user. The constructor stores the credentials
 * and server root. Authenticate posts the credentials and keeps the returned session token, user
 * ID and expiry, and every other call goes through Request with those values as headers. Readers
 * parse the JSON reply with fastJSON and wrap each object in a model class, returning an empty
 * list or null when the call or the parse fails. Writers that return nothing pass throwOnError, so
 * their failures reach the caller as exceptions. Call Init or Authenticate first: until then the
 * expiry is DateTime.MaxValue, so Request never logs in by itself and sends empty token headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Text;
using System.Web;
using System.Xml.Linq;

using fastJSON;

namespace jalrovex.booked
{
	/// <summary>
	/// One instance holds one user's credentials and at most one session. Every token call reads
	/// _accessToken and _userID, and Request may overwrite them in the middle of a call by
	/// re-authenticating.
	/// </summary>
	class msBooked
	{

		/// <summary>
		/// HTTP verbs. Request checks for a body by exact comparison with POST, and every caller
		/// passes these constants.
		/// </summary>
		const string POST			= "POST";
		const string GET			= "GET";
		const string DELETE			= "DELETE";
		/// <summary>
		/// Endpoint paths that AddressComposer appends to the service root. The paths ending in a
		/// slash get an ID or reference number appended, so GETRESOURCES + 12 gives /Resources/12.
		/// </summary>
		const string AUTHENTICATE	= "/Authentication/Authenticate";
		const string SIGNOUT		= "/Authentication/SignOut";
		const string GETRESOURCES	= "/Resources/";		
		const string GETRESOURCESGROUP = "/Resources/Groups";
		const string GETRESERVATIONS = "/Reservations/";
		const string FILTERRESERVATION  = "/Reservations";
		const string GETAVAILABILITY = "/Resources/Availability";

		const string GETACCESSORY = "/Accessories/";
		const string GETCATEGORYATTRIBUTE = "/Attributes/Category/";
		const string GETATTRIBUTE = "/Attributes/";
		const string GETGROUPS = "/Groups/";
		/// <summary>
		/// Holds the same text as GETRESERVATIONS; all the reservation methods use this one.
		/// </summary>
		const string RESERVATIONS = "/Reservations/";
		const string SCHEDULES = "/Schedules/";
		/// <summary>
		/// Has no ID of its own; it goes after a schedule ID, so schedule 4 gives
		/// /Schedules/4/Slots.
		/// </summary>
		const string SLOTS = "/Slots";
		const string STATUS = "/Resources/Status";
		const string STATUSREASONS = "/Resources/Status/Reasons";
		const string RESOURCETYPES = "/Resources/Types";
		const string USERS = "/Users/";

		/// <summary>
		/// Fixed at construction. Authenticate resends the same pair each time the session expires.
		/// </summary>
		string _username		= "";
		string _password		= "";
		string _serverAddress	= "";

		/// <summary>
		/// Session state, written only by ParseAuthenticationRequest and read by Request and
		/// SignOutRequest.
		/// </summary>
		string _accessToken = "";
		string _userID = "";
		/// <summary>
		/// The MaxValue start means Request never sees the session as expired before the first
		/// login. An expiry the parser cannot read becomes MinValue instead, so every later token
		/// call logs in again first.
		/// </summary>
		DateTime _sessionExpires = DateTime.MaxValue;
		bool _isAuthenticate = false;

		/// <summary>
		/// Stores the arguments as given and registers the certificate callback. It makes no
		/// network call, so the instance stays unauthenticated until Init or Authenticate runs.
		/// </summary>
		public msBooked(string username, string password, string serverAddress)
		{
			_username		= username;
			_password		= password;
			_serverAddress	= serverAddress;

			// The callback goes on the static ServicePointManager, so it applies to every HTTPS
			// request in the process, not only to this instance's requests.
			SubscribeToHTTPS();
		}

		public string Username
		{
			get
			{
				return _username;
			}
		}

		public string Password
		{
			get
			{
				return _password;
			}
		}

		public string ServerAddress
		{
			get
			{
				return _serverAddress;
			}
		}

		/// <summary>
		/// Reflects only the last authentication reply that parsed fully. SignOut does not change
		/// it.
		/// </summary>
		public bool IsAuthenticate
		{
			get
			{
				return _isAuthenticate;
			}
		}

		/// <summary>
		/// Sends one HTTP call and returns the response body, or "" on any exception, including
		/// non-success status codes that GetResponse throws. Callers treat "" as "no data".
		/// With throwOnError the exception goes on to the caller instead, for the calls that
		/// return nothing and so could not tell a failure otherwise.
		/// </summary>
		private string Request(string method, string strRequest, string address, bool useToken = false, bool throwOnError = false)
		{
			string response					= "";

			HttpWebRequest webRequest		= null;
			HttpWebResponse webResponse		= null;	
			
			try
			{
				// JSON goes out as UTF-8, so names or passwords outside ASCII reach the server as typed.
				Byte[] postArray = System.Text.Encoding.UTF8.GetBytes(strRequest);

				webRequest = (HttpWebRequest)WebRequest.Create(address);
				webRequest.Method = method.ToUpper();
				webRequest.ContentType = "application/json";
				// Set for every verb. GET and DELETE callers pass "", so their length is 0 and
				// nothing is written.
				webRequest.ContentLength = postArray.Length;

				if(useToken == true)
				{
					// The expiry is checked before the headers are added, so a renewed token is
					// the one that gets sent. Authenticate calls Request with useToken false, so
					// this step cannot recurse.
					if (DateTime.Now > _sessionExpires)
					{
						Authenticate();
					}		

					// These headers must be set before GetRequestStream below, because
					// HttpWebRequest rejects header changes once the request stream is open.
					webRequest.Headers.Add("X-Booked-SessionToken", _accessToken);
					webRequest.Headers.Add("X-Booked-UserId", _userID);
				}
				
				// Only POST writes a body. The test uses the argument as passed, not the
				// upper-cased Method.
				if(method == POST)
				{
					using(Stream webPostStream = webRequest.GetRequestStream())
					{
						webPostStream.Write(postArray, 0, postArray.Length);
					}
				}

				webResponse		= (HttpWebResponse)webRequest.GetResponse();
				// StreamReader decodes the body as UTF-8 unless it starts with a byte order mark.
				response 		= new StreamReader(webResponse.GetResponseStream()).ReadToEnd().ToString();
			
			}
			catch (Exception e)
			{
				if(msUtility.debugMode)
					Console.WriteLine(e.Message);
				// A bare throw keeps the original stack trace. The finally block still disposes
				// the response before the exception leaves.
				if(throwOnError)
					throw;
			}
			finally
			{
				// The whole body sits in the try, so a failure anywhere, from creating the request
				// to reading the reply, falls through to an empty result (or, with throwOnError,
				// to the caller).
				webRequest = null;

				if (webResponse != null)
				{
					// Disposing returns the connection to the pool. Otherwise later requests to
					// the same host can wait on the per-host connection limit.
					webResponse.Dispose();
				}

				webResponse = null;
			}

			return response;	
		}

		/// <summary>
		/// With server address S and subRoot "/Users/7", this returns S +
		/// "/Web/Services/index.php/Users/7". A trailing slash on S is kept, which gives "//Web".
		/// </summary>
		private string AddressComposer(string subRoot)
		{
			return _serverAddress + "/Web/Services/index.php" + subRoot;
		}

		/// <summary>
		/// Builds a form-encoded string in the dictionary's enumeration order, with a trailing
		/// ampersand. For example, {a:"1", b:"x y"} gives "a=1&amp;b=x+y&amp;", and an empty
		/// dictionary gives "".
		/// </summary>
		private string GetPOSTString(Dictionary<string, string> postParameters)
		{
			string postString = "";
			foreach (string key in postParameters.Keys)
			{
				postString += HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(postParameters[key]) + "&";
			}

			return postString;
		}

		private void SubscribeToHTTPS()
		{
			System.Net.ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(AllwaysGoodCertificate);			
		}

		/// <summary>
		/// Accepts a certificate only when the platform reports no policy errors, so an expired,
		/// untrusted or mismatched certificate still fails the request.
		/// </summary>
		private static bool AllwaysGoodCertificate(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
		{
			return policyErrors == SslPolicyErrors.None;
		}

		// Accessory

		public List<msBookedAccessory> GetAccessores()
		{
			// The result is never null. A failed request, an unparseable reply or a missing
			// "accessories" key all leave it empty. If one element fails to convert, the elements
			// added before it are kept and the rest are skipped.
			List<msBookedAccessory> accessories	= new List<msBookedAccessory>();

			string requestResult = Request(GET, "", AddressComposer(GETACCESSORY), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					// fastJSON gives a JSON object as Dictionary<string, object> and an array as
					// List<object>. The as casts yield null for any other shape instead of
					// throwing.
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("accessories"))
						{
							List<object> jsonAccessories = json["accessories"] as List<object>;							
							if (jsonAccessories != null)
							{
								foreach (Dictionary<string, object> jsonAccessory in jsonAccessories)
								{
									accessories.Add(new msBookedAccessory(jsonAccessory));
								}
							}
						}

					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return accessories;
		}

		/// <summary>
		/// Requests /Accessories/{accessoryID}, so 5 gives /Accessories/5. Returns null when the
		/// request fails or the reply is not a JSON object; otherwise the accessory holds whatever
		/// fields the reply had.
		/// </summary>
		public msBookedAccessory GetAccessory(int accessoryID)
		{
			msBookedAccessory accessory = null;			

			string address = ""; 
			address = GETACCESSORY + accessoryID;

			string 	requestResult = Request(GET, "", AddressComposer(address), true);
			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{							
						accessory = new msBookedAccessory(json);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return accessory;
		}

		
		// custom attributes
		public msBookedAttribute GetCustomAttribute(int attributeID)
		{
			// Follows the same pattern against /Attributes/{attributeID}. It stays null if the
			// call fails or the reply is not an object.
			msBookedAttribute attribute = null;			

			string address = ""; 
			address = GETATTRIBUTE + attributeID;

			string 	requestResult = Request(GET, "", AddressComposer(address), true);
			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{							
						attribute = new msBookedAttribute(json);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return attribute;
		}

		// groups

		public List<msBookedGroup> GetGroups()
		{
			// Reads the "groups" array. The list is empty on any failure and keeps the groups
			// converted before an element error.
			List<msBookedGroup> groups	= new List<msBookedGroup>();
			
			string requestResult = Request(GET, "", AddressComposer(GETGROUPS), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("groups"))
						{
							List<object> jsonGroups = json["groups"] as List<object>;							
							if (jsonGroups != null)
							{
								foreach (Dictionary<string, object> jsonGroup in jsonGroups)
								{
									groups.Add(new msBookedGroup(jsonGroup));
								}
							}
						}

					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return groups;
		}

		public msBookedGroup GetGroup(int groupID)
		{
			// Stays null unless /Groups/{groupID} returns a JSON object.
			msBookedGroup group = null;
			
			string address = ""; 
			address = GETGROUPS + groupID;

			string 	requestResult = Request(GET, "", AddressComposer(address), true);
			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{							
						group = new msBookedGroup(json);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return group;
		}
		
		// Reservations

		public string CreateReservation(msBookedReservationRequest reservation)
		{
			// Holds the server's referenceNumber, or "" when the request object is null, the call
			// fails or the reply lacks that key. Callers can test the result with
			// string.IsNullOrEmpty.
			string reservationID = "";

			if(reservation != null)
			{
				string jsonString = reservation.Serialize();
				// Uses the default throwOnError false, so a failed POST shows up only as the empty
				// result.
				string requestResult = Request(POST, jsonString, AddressComposer(RESERVATIONS), true);

				if (!string.IsNullOrEmpty(requestResult))
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{
						if (json.ContainsKey("referenceNumber"))
						{
							// ToString handles a reference number sent either as a JSON string or
							// as a number.
							reservationID = json["referenceNumber"].ToString();
						}
					}
				}
			}

			return reservationID;
		}

		/// <summary>
		/// Posts the full serialized request to /Reservations/{referenceNuber}. It returns the
		/// referenceNumber from the reply, or "" in the same cases as CreateReservation.
		/// </summary>
		public string UpdateReservation(msBookedReservationRequest reservation, string referenceNuber)
		{
			string reservationID = "";
			
			if(reservation != null)
			{
				string jsonString = reservation.Serialize();
				string requestResult = Request(POST, jsonString, AddressComposer(RESERVATIONS + referenceNuber), true);
				
				if (!string.IsNullOrEmpty(requestResult))
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{
						if (json.ContainsKey("referenceNumber"))
						{
							reservationID = json["referenceNumber"].ToString();
						}
					}
				}
			}
			
			return reservationID;
		}

		/// <summary>
		/// Approval, check-in, check-out and delete discard the reply; a failed call throws the
		/// request's exception to the caller.
		/// </summary>
		public void ApproveReservation(string referenceNuber)
		{
			// For example, reference R posts an empty body to /Reservations/R/Approval. Check-in
			// and check-out differ only in the last path segment.
			string requestResult = Request(POST, "", AddressComposer(RESERVATIONS + referenceNuber + "/Approval"), true, true);						
		}

		public void CheckInReservation(string referenceNuber)
		{
			string requestResult = Request(POST, "", AddressComposer(RESERVATIONS + referenceNuber + "/CheckIn"), true, true);						
		}

		public void CheckOutReservation(string referenceNuber)
		{
			string requestResult = Request(POST, "", AddressComposer(RESERVATIONS + referenceNuber + "/CheckOut"), true, true);						
		}

		public List<msBookedReservation> GetReservations()
		{			
			// Lists everything /Reservations/ returns, with no filter. The list is empty on
			// failure and partial if an element cannot be converted.
			List<msBookedReservation> reservations	= new List<msBookedReservation>();
			
			string requestResult = Request(GET, "", AddressComposer(RESERVATIONS), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("reservations"))
						{
							List<object> jsonReservations = json["reservations"] as List<object>;							
							if (jsonReservations != null)
							{
								foreach (Dictionary<string, object> jsonReservation in jsonReservations)
								{
									reservations.Add(new msBookedReservation(jsonReservation));
								}
							}
						}

					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return reservations;
		}

		public msBookedReservation GetReservation(string referenceNuber)
		{
			// Stays null unless /Reservations/{referenceNuber} returns a JSON object.
			msBookedReservation reservation = null;

			string requestResult = Request(GET, "", AddressComposer(RESERVATIONS + referenceNuber), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{
						reservation = new msBookedReservation(json);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return reservation;
		}

		public void DeleteReservation(string referenceNuber)
		{
			// Request writes a body only for POST, so this DELETE goes out with no body and a
			// Content-Length of 0.
			string requestResult = Request(DELETE, "", AddressComposer(RESERVATIONS + referenceNuber), true, true);			
		}

		//Resources

		public void CreateResource(msBookedResourceRequest resource)
		{
			// A null request sends nothing and throws nothing. Otherwise a failed POST throws to
			// the caller.
			if(resource != null)
			{
				string jsonString = resource.Serialize();
				string requestResult = Request(POST, jsonString, AddressComposer(GETRESOURCES), true, true);
			}
		}

		/// <summary>
		/// Posts to /Resources/{resourceID}, so 12 gives /Resources/12. The reply is discarded.
		/// </summary>
		public void UpdateResource(msBookedResourceRequest resource, int resourceID)
		{
			if(resource != null)
			{
				string jsonString = resource.Serialize();
				string requestResult = Request(POST, jsonString, AddressComposer(GETRESOURCES + resourceID.ToString()), true, true);
			}			
		}

		public List<msBookedStatus> GetStatuses()
		{
			// Reads the "statuses" array from /Resources/Status. The list is empty on failure and
			// partial after an element error.
			List<msBookedStatus> statuses = new List<msBookedStatus>();
			
			string requestResult = Request(GET, "", AddressComposer(STATUS), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("statuses"))
						{
							List<object> jsonStatuses = json["statuses"] as List<object>;							
							if (jsonStatuses != null)
							{
								foreach (Dictionary<string, object> jsonStatus in jsonStatuses)
								{
									statuses.Add(new msBookedStatus(jsonStatus));
								}
							}
						}

					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return statuses;
		}

		public List<msBookedResource> GetResources()
		{
			// Reads the "resources" array. The list is empty on failure and keeps the resources
			// converted before an element error.
			List<msBookedResource> resources	= new List<msBookedResource>();
			
			string requestResult = Request(GET, "", AddressComposer(GETRESOURCES), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("resources"))
						{
							List<object> jsonResources = json["resources"] as List<object>;							
							if (jsonResources != null)
							{
								foreach (Dictionary<string, object> jsonResource in jsonResources)
								{
									resources.Add(new msBookedResource(jsonResource));
								}
							}
						}

					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return resources;
		}

		public List<msBookedStatusReason> GetStatusReasons()
		{
			// The reply's array is under the key "reasons", not "statuses".
			List<msBookedStatusReason> reasons	= new List<msBookedStatusReason>();
			
			string requestResult = Request(GET, "", AddressComposer(STATUSREASONS), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("reasons"))
						{
							List<object> jsonReasons = json["reasons"] as List<object>;							
							if (jsonReasons != null)
							{
								foreach (Dictionary<string, object> jsonReason in jsonReasons)
								{
									reasons.Add(new msBookedStatusReason(jsonReason));
								}
							}
						}

					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return reasons;
		}

		/// <summary>
		/// Unlike the other readers, "resources" here is an array of arrays, and all the inner
		/// items are flattened into one list in order: [[a, b], [c]] gives three entries. An inner
		/// element of the wrong shape fails its cast, which ends the loop and keeps the entries
		/// gathered so far.
		/// </summary>
		public List<msBookedAvailability> GetAvailability()
		{
			List<msBookedAvailability> availabilities	= new List<msBookedAvailability>();

			string requestResult = Request(GET, "", AddressComposer(GETAVAILABILITY), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("resources"))
						{
							List<object> jsonArray = json["resources"] as List<object>;							
							if (jsonArray != null)
							{
								foreach (List<object> jsonAvailabilities in jsonArray)
								{
									foreach (Dictionary<string, object> jsonAvailability in jsonAvailabilities)
									{
										availabilities.Add(new msBookedAvailability(jsonAvailability));
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return availabilities;
		}

		public void GetResourcesGroups()
		{
			
		}

		public msBookedResource GetResource(int resourceID)
		{
			// Stays null unless /Resources/{resourceID} returns a JSON object.
			msBookedResource resourceResult = null;

			string address = "";
			address = GETRESOURCES + resourceID.ToString();

			string requestResult	= Request(GET, "", AddressComposer(address), true);

			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{
						resourceResult = new msBookedResource(json);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return resourceResult;
		}

		public void GetResourcesType()
		{
					
		}

		public List<msBookedSchedule> GetSchedules()
		{
			// Reads the "schedules" array from /Schedules/. The list is empty on failure.
			List<msBookedSchedule> schedules = new List<msBookedSchedule>();

			string requestResult = Request(GET, "", AddressComposer(SCHEDULES), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{						
						if (json.ContainsKey("schedules"))
						{
							List<object> jsonArray = json["schedules"] as List<object>;							
							if (jsonArray != null)
							{
								foreach (Dictionary<string, object> jsonSchedule in jsonArray)
								{
									schedules.Add(new msBookedSchedule(jsonSchedule));
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return schedules;
		}

		public msBookedSchedule GetSchedule(int scheduledID)
		{
			// Stays null unless /Schedules/{scheduledID} returns a JSON object.
			msBookedSchedule schedule = null;
			
			string requestResult	= Request(GET, "", AddressComposer(SCHEDULES + scheduledID.ToString()), true);
			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{
						schedule = new msBookedSchedule(json);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return schedule;
		}

		public void GetSlots(int scheduledID)
		{
			string requestResult	= Request(GET, "", AddressComposer(SCHEDULES + scheduledID.ToString() + SLOTS), true);
		}


		// Users

		public void CreateUser(msBookedUserRequest user)
		{
			// A null user sends nothing. Otherwise the serialized user is posted to /Users/, and a
			// failure throws.
			if(user != null)
			{
				string jsonString = user.Serialize();
				string requestResult = Request(POST, jsonString, AddressComposer(USERS), true, true);
			}
		}

		/// <summary>
		/// Posts to /Users/{userID}, so 7 gives /Users/7. A failure throws.
		/// </summary>
		public void UpdateUser(msBookedUserRequest user, int userID)
		{
			if(user != null)
			{
				string jsonString = user.Serialize();
				string requestResult = Request(POST, jsonString, AddressComposer(USERS + userID), true, true);
			}
		}

		public void UpdateUserPassword(string newPassword, int userID)
		{
			// The new password is escaped as a JSON string value.
			string jsonString = "{ \"password\":\"" + msBookedReservationRequest.EscapeJsonString(newPassword) + "\"}"; 
			// Posts to /Users/{userID}/Password, for example /Users/7/Password. A failure throws.
			string requestResult = Request(POST, jsonString, AddressComposer(USERS + userID + "/Password"), true, true);
		}

		public List<msBookedUser> GetUsers()
		{
			// Reads the "users" array. The list is empty on failure and keeps the users converted
			// before an element error.
			List<msBookedUser> users	= new List<msBookedUser>();
			
			string requestResult = Request(GET, "", AddressComposer(USERS), true);			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;

					if (json != null)
					{						
						if (json.ContainsKey("users"))
						{
							List<object> jsonUsers = json["users"] as List<object>;							
							if (jsonUsers != null)
							{
								foreach (Dictionary<string, object> jsonUser in jsonUsers)
								{
									users.Add(new msBookedUser(jsonUser));
								}
							}
						}

					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}

			return users;
		}

		public msBookedUser GetUser(int userID)
		{
			// Stays null unless /Users/{userID} returns a JSON object.
			msBookedUser user = null;
			
			string address = ""; 
			address = USERS + userID;

			string 	requestResult = Request(GET, "", AddressComposer(address), true);
			
			if (!string.IsNullOrEmpty(requestResult))
			{
				try
				{
					Dictionary<string, object> json = fastJSON.JSON.Parse(requestResult) as Dictionary<string, object>;
					
					if (json != null)
					{							
						user = new msBookedUser(json);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode)
						Console.WriteLine(e.Message);
				}
			}
			
			return user;
		}

		public void DeleteUser(int userID)
		{
			// Sends no body, as with DeleteReservation. A failure throws.
			string requestResult = Request(DELETE, "", AddressComposer(USERS + userID), true, true);
		}
		

		// Authentication
		public void Init()
		{
			// Authenticate's result is discarded here, so callers check IsAuthenticate afterwards.
			Authenticate();
		}

		public void Term()
		{
			SignOut();
		}

		/// <summary>
		/// Posts the credentials without token headers. If the request fails, the reply is "",
		/// nothing is parsed, and the previous _isAuthenticate value is returned unchanged.
		/// </summary>
		public bool Authenticate()
		{
			string authentication = Request(POST, AuthentificationRequest(), AddressComposer(AUTHENTICATE), false);

			ParseAuthenticationRequest(authentication);
			return _isAuthenticate;
		}

		public void SignOut()
		{			
			// Sends the current user ID and token. The reply is discarded, a failure is swallowed,
			// and the stored session fields keep their values.
			string authentication = Request(POST, SignOutRequest(), AddressComposer(SIGNOUT), false);
		}

		private string AuthentificationRequest()
		{
			// Built by hand rather than by a serializer. Each value goes through EscapeJsonString
			// before it is placed between the quotes.
			string request = "{\"username\":\"" + msBookedReservationRequest.EscapeJsonString(_username) + "\",\"password\":\"" + msBookedReservationRequest.EscapeJsonString(_password) + "\"}";
			return request;
		}

		private string SignOutRequest()
		{
			string request = "{\"userId\":\"" + _userID + "\",\"sessionToken\":\"" + _accessToken + "\"}";
			return request;
		}

		/// <summary>
		/// The session changes only when the reply is a JSON object with all four keys; otherwise
		/// every field keeps its previous value.
		/// </summary>
		private void ParseAuthenticationRequest(string json)
		{			
			if (!string.IsNullOrEmpty(json))
			{
				try
				{
					Dictionary<string, object > myData;
					myData = fastJSON.JSON.Parse(json) as Dictionary<string, object>;						

					if(myData != null)
					{
						if(myData.ContainsKey("sessionToken") && myData.ContainsKey("sessionExpires") && myData.ContainsKey("userId") && myData.ContainsKey("isAuthenticated") )
						{
							string sessionToken = "";
							if(null != sessionToken)
							{
								 sessionToken = myData["sessionToken"].ToString();
							}
							
							string sessionExpires = "";
							myData["sessionExpires"].ToString();
							if(null != sessionExpires)
							{
								sessionExpires = myData["sessionExpires"].ToString();
							}

							string userId = "";
							if(null != userId)
							{
										userId = myData["userId"].ToString();
							}

							string isAuthenticated = "";
							if(null != isAuthenticated)
							{
								isAuthenticated = myData["isAuthenticated"].ToString();
							}					

							// If any of the four values is empty, only _isAuthenticate is cleared.
							// The old token, user ID and expiry stay as they were.
							if(	String.IsNullOrEmpty(sessionToken)    ||
							   	String.IsNullOrEmpty(sessionExpires)  ||
							   	String.IsNullOrEmpty(userId)          ||
							   	String.IsNullOrEmpty(isAuthenticated) 
							   )
							{
								_isAuthenticate = false;
								return;
							}

							if (!String.IsNullOrEmpty(sessionToken))
							{
								_accessToken = sessionToken;
							}
								
							if (!String.IsNullOrEmpty(sessionExpires))
							{
								// DateTime.TryParse reads the text in the current culture. On
								// failure the expiry becomes MinValue, so every later token call
								// in Request logs in again first.
								if (DateTime.TryParse(sessionExpires, out _sessionExpires) == false )
								{
									_sessionExpires = DateTime.MinValue;
								}
							}
								
							if (!String.IsNullOrEmpty(userId))
							{
								_userID = userId;
							}
								
							if (!String.IsNullOrEmpty(isAuthenticated))
							{
								// fastJSON gives JSON true as a bool whose ToString is "True", and
								// bool.TryParse accepts that regardless of case. A value such as
								// "yes" fails and leaves the flag false.
								if (bool.TryParse(isAuthenticated, out _isAuthenticate) == false)
								{
									_isAuthenticate = false;
								}
							}
						}
					} 

				}
				catch (Exception e)
				{
					// A key present with a JSON null makes ToString throw before any field is
					// assigned, so the session state is left untouched. The message is printed
					// only in debug mode.
					if (msUtility.debugMode) 
						Console.WriteLine(e.Message);
				}

			}
		}
	}
}

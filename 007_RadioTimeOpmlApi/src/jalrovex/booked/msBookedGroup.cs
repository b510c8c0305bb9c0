/*
 * Builds a read-only view of a Booked group from either JSON text or an already-parsed dictionary,
 * filling its ID, name, link hrefs and member IDs. The string constructor parses with fastJSON and
 * hands any resulting dictionary to the dictionary parser, so both constructors share one code
 * path. Any exception is swallowed and printed only when msUtility.debugMode is set, which leaves
 * the object with defaults or with only the fields read before the failure.
 */
using System;
using System.Collections.Generic;
using fastJSON;

namespace jalrovex.booked
{
	public class msBookedGroup
	{
		/// <summary>
		/// The database ID of the group in Booked.
		/// </summary>
		public string ID
		{
			get
			{
				return _id;
			}
		}
		private string _id = "";

		/// <summary>
		/// The display name of the group in Booked.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}
		private string _name = "";

		/// <summary>
		/// The link addresses of the group.
		/// </summary>
		public List<string> Links
		{
			get
			{
				return _links;
			}
		}
		private List<string> _links = new List<string>();

		/// <summary>
		/// A list of all members of the group.
		/// </summary>
		public List<string> UsersID
		{
			get
			{
				return _usersID;
			}
		}
		private List<string> _usersID = new List<string>();

		public msBookedGroup(string json)
		{
			Parse(json);
		}

		public msBookedGroup(Dictionary<string, object> json)
		{
			Parse(json);
		}

		private void Parse(string json)
		{
			if (string.IsNullOrEmpty(json) == false)
			{
				try
				{
					var tmpDictionary = fastJSON.JSON.Parse(json) as Dictionary<string, object>;
					if (tmpDictionary != null)
					{
						Parse(tmpDictionary);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode == true)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
		}

		private void Parse(Dictionary<string, object> json)
		{
			if (json != null)
			{
				try
				{
					if (json != null)
					{
						//Type safe all the things!
						if (json.ContainsKey("id") == true)
						{
							if (json["id"] != null)
							{
								_id = json["id"].ToString();
							}
						}
						if (json.ContainsKey("name") == true)
						{
							if (json["name"] != null)
							{
								_name = json["name"].ToString();
							}
						}
						if (json.ContainsKey("links") == true)
						{
							if (json["links"] != null)
							{
								var tmpValues = json["links"] as List<object>;
								// Each element is cast to a dictionary and its "href" read. A
								// non-object element or a missing "href" throws, and the catch
								// then stops the whole parse, so "users" is never read.
								foreach (Dictionary<string, object> val in tmpValues)
								{
									_links.Add(val["href"].ToString());
								}
							}
						}
						if (json.ContainsKey("users") == true)
						{
							// With no null check, a "users" key whose value is null or not a list
							// throws at the foreach and is absorbed by the catch. A non-string
							// element does the same.
							var tmpValues = json["users"] as List<object>;
							foreach (string val in tmpValues)
							{
								// Only the last '/'-separated segment is kept as the member ID,
								// e.g. "Users/12" splits into ["Users","12"] and "12" is stored.
								// Split always returns at least one element, and a trailing slash
								// yields an empty ID.
								string[] tmpStr = val.Split('/');
								if (tmpStr.Length > 0)
								{
									_usersID.Add(tmpStr[tmpStr.Length-1]);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode == true)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
		}
	}
}

/*
 * Turns one accessory object from a service's JSON reply into a read-only model, either from raw
 * JSON text or from a dictionary fastJSON has already parsed. The string constructor parses the
 * text and then takes the dictionary path. Missing keys keep the defaults: empty strings, -1
 * counts and no links.
 */
using System;
using System.Collections.Generic;

using fastJSON;

namespace jalrovex.booked
{
	public class msBookedAccessory
	{
		private string _id	= "";
		private string _name = "";
		/// <summary>
		/// -1 marks a key that was absent. A present value that is not an integer becomes 0,
		/// because int.TryParse sets its out argument to 0 on failure: "3" gives 3 and "x" gives 0.
		/// </summary>
		private int _quantityAvailable = -1;
		private int _associatedResourceCount = -1;
		private List<string> _links = new List<string>();

		public string ID
		{
			get
			{
				return _id;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public int QuantityAvailable
		{
			get
			{
				return _quantityAvailable;
			}
		}

		public int AssociatedResourceCount
		{
			get
			{
				return _associatedResourceCount;
			}
		}

		/// <summary>
		/// Returns the live list, so a caller's changes show on this object.
		/// </summary>
		public List<string> Links
		{
			get
			{
				return _links;
			}
		}

		
		public msBookedAccessory(string json)
		{
			Parse(json);
		}

		public msBookedAccessory(Dictionary<string, object> json)
		{
			Parse(json);
		}


		private void Parse(string json)
		{			
			if (!string.IsNullOrEmpty(json))
			{
				try
				{
					Dictionary<string, object>  myData;
					myData = fastJSON.JSON.Parse(json) as Dictionary<string, object>;						
					
					if(myData != null)
					{
						Parse(myData);
					}
				}
				catch (Exception e)
				{
					if (msUtility.debugMode) 
						Console.WriteLine(e.Message);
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
						if (json.ContainsKey("id"))
						{
							if (json["id"] != null)
							{
								_id = json["id"].ToString();
							}
						}
						
						if (json.ContainsKey("name"))
						{
							if (json["name"] != null)
							{
								_name = json["name"].ToString();
							}
						}

						if (json.ContainsKey("quantityAvailable"))
						{
							if (json["quantityAvailable"] != null)
							{
								int.TryParse(json["quantityAvailable"].ToString(), out _quantityAvailable);
							}
						}

						if (json.ContainsKey("associatedResourceCount"))
						{
							if (json["associatedResourceCount"] != null)
							{
								int.TryParse(json["associatedResourceCount"].ToString(), out _associatedResourceCount);
							}
						}

						
						if(json.ContainsKey("links"))
						{
							if (json["links"] != null)
							{
								List<object> links = json["links"] as List<object>;
								// Each link must be an object with an href key, and the hrefs are
								// kept in reply order. A non-object element or a missing href
								// throws; the catch below then leaves the links gathered so far
								// and the fields set above.
								foreach(Dictionary<string, object> element in links)
								{
									_links.Add(element["href"].ToString());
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
		}
	}
}

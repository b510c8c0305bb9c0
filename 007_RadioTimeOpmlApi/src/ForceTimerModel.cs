/*
 * Holds a value and a component ID tied to a start and end time, and converts lists of them to and
 * from a JSON array of objects. ToJSON builds the text by hand with invariant-culture dates and
 * escaped strings, and FromJSON parses it with fastJSON and reads the dates back with the same
 * invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using fastJSON;

public class ForceTimerModel
{
	private string _value = "";
	private string _componentID = "";
	private DateTime _startDate = DateTime.MinValue;
	private DateTime _endDate = DateTime.MinValue;

	public ForceTimerModel(DateTime startDate, DateTime endDate, string value, string componentID)
	{
		_startDate = startDate;
		_endDate = endDate;
		_value = value;
		_componentID = componentID;
	}

	public DateTime StartDate
	{
		get { return _startDate; }
		set { _startDate = value; }
	}

	public DateTime EndDate
	{
		get { return _endDate; }
		set { _endDate = value; }
	}

	public string Value
	{
		get { return _value; }
		set { _value = value; }
	}

	public string ComponentID
	{
		get { return _componentID; }
		set { _componentID = value; }
	}

	private static string EscapeJSON(string s)
	{
		if (s == null) return "";
		// Backslashes are doubled first so the backslash added before each quote is not doubled
		// again; reversed, a"b would come out as a\\"b instead of a\"b.
		return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
	}

	public static string ToJSON(List<ForceTimerModel> data)
	{
		string json = "[";
		foreach (ForceTimerModel t in data)
		{
			// Every object is followed by a comma, and the last one is removed after the loop.
			json += "{ " +
				"\"startDate\":\"" + t.StartDate.ToString(CultureInfo.InvariantCulture) + "\"" +
			   ",\"endDate\":\"" + t.EndDate.ToString(CultureInfo.InvariantCulture) + "\"" +
			   ",\"value\":\"" + EscapeJSON(t.Value) + "\"" +
			   ",\"componentID\":\"" + EscapeJSON(t.ComponentID) + "\"" +
			   "},";
		}
		if (data != null && data.Count > 0)
		{
			// Drops the trailing comma. An empty list skips this step and yields "[]".
			json = json.Substring(0, json.Length - 1);
		}
		json += "]";
		return json;
	}

	public static List<ForceTimerModel> FromJSON(string json)
	{
		List<ForceTimerModel> data = new List<ForceTimerModel>();
		try
		{
			if (!string.IsNullOrEmpty(json))
			{
				var parsedJSON = JSON.Parse(json);
				List<object> objects = parsedJSON as List<object>;
				if (objects != null)
				{
					// An element that is not an object makes this cast throw, which ends parsing
					// at that point.
					foreach (Dictionary<string, object> keyval in objects)
					{
						if (keyval != null)
						{
							// startDate, endDate and value are required, while componentID falls
							// back to an empty string.
							if (keyval.ContainsKey("startDate") && keyval.ContainsKey("endDate") && keyval.ContainsKey("value"))
							{
								DateTime startDate = DateTime.MinValue;
								DateTime endDate = DateTime.MinValue;
								string value = "";
								string componentID = keyval.ContainsKey("componentID") && keyval["componentID"] != null ? keyval["componentID"].ToString() : "";
								// The entry is kept only if both dates parse. Otherwise it is
								// skipped without notice.
								if (DateTime.TryParse(keyval["startDate"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out startDate) && DateTime.TryParse(keyval["endDate"].ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
								{
									value = keyval["value"].ToString();                                    
									data.Add(new ForceTimerModel(startDate, endDate, value, componentID));
								}
							}
						}
					}
				}
			}
		}
		catch(Exception ex)
		{
			// Any failure still returns the entries collected before it.
			Console.WriteLine("Error on parse ForceTimerModel from json: " + ex.Message);
		}
		return data;
	}
}

using System;
using System.Collections.Generic;
using fastJSON;

namespace jalrovex.booked
{
	/// <summary>
	/// Read-only view of one custom attribute from a Booked JSON reply; every field keeps its
	/// default when its key is missing, null or unreadable.
	/// </summary>
	public class msBookedAttribute
	{
		/// <summary>
		/// Database ID of the attribute.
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
		/// The label of the attribute.
		/// </summary>
		public string label
		{
			get
			{
				return _label;
			}
		}
		private string _label = "";

		/// <summary>
		/// The value of the attribute.
		/// </summary>
		public string value
		{
			get
			{
				return _value;
			}
		}
		private string _value = "";

		/// <summary>
		/// The value type for this attribute.
		/// </summary>
		public EmsBookedAttributeType type
		{
			get
			{
				return _type;
			}
		}
		private EmsBookedAttributeType _type = EmsBookedAttributeType.Unknown;

		/// <summary>
		/// The attribute's category type in Booked.
		/// </summary>
		public EmsBookedAttributeCategoryID categoryId
		{
			get
			{
				return _categoryId;
			}
		}
		private EmsBookedAttributeCategoryID _categoryId = EmsBookedAttributeCategoryID.Unknown;

		/// <summary>
		/// The regex containing the format in which data should be sent for this attribute.
		/// </summary>
		public string regex
		{
			get
			{
				return _regex;
			}
		}
		private string _regex = "";

		/// <summary>
		/// Whether or not the attribute is required for Booked. 
		/// </summary>
		public bool required
		{
			get
			{
				return _required;
			}
		}
		private bool _required = false;

		/// <summary>
		/// A list of possible values as defined in Booked.
		/// </summary>
		public List<string> possibleValues
		{
			get
			{
				return _possibleValues;
			}
		}
		private List<string> _possibleValues = new List<string>();

		/// <summary>
		/// The display order defined in Booked.
		/// </summary>
		public int sortOrder
		{
			get
			{
				return _sortOrder;
			}
		}
		private int _sortOrder = -1;

		/// <summary>
		/// A list of Resources IDs that this attribute applies to.
		/// </summary>
		public List<string> appliesToIds
		{
			get
			{
				return _appliesToIds;
			}
		}
		private List<string> _appliesToIds = new List<string>();

		/// <summary>
		/// Whether or not this attribute is used only by admin users.
		/// </summary>
		public bool adminOnly
		{
			get
			{
				return _adminOnly;
			}
		}
		private bool _adminOnly = false;

		/// <summary>
		/// Whether or not this attribute is private.
		/// </summary>
		public bool isPrivate
		{
			get
			{
				return _isPrivate;
			}
		}
		private bool _isPrivate = false;

		/// <summary>
		/// The link addresses of the attribute.
		/// </summary>
		public List<string> links
		{
			get
			{
				return _links;
			}
		}
		private List<string> _links = new List<string>();

		/// <summary>
		/// An empty, null or non-object string leaves all defaults in place; nothing is thrown to
		/// the caller.
		/// </summary>
		public msBookedAttribute(string json)
		{
			Parse(json);
		}

		public msBookedAttribute(Dictionary<string, object> json)
		{
			Parse(json);
		}

		private void Parse(string json)
		{
			if (string.IsNullOrEmpty(json) == false)
			{
				try
				{
					// fastJSON returns objects as Dictionary<string, object> and arrays as
					// List<object>, which is what the casts below rely on.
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

		/// <summary>
		/// Any exception stops parsing at that key, so fields already read keep their values and
		/// later ones keep their defaults.
		/// </summary>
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
								_id = json["id"].ToString ();
							}
						}
						if (json.ContainsKey("label") == true)
						{
							if (json["label"] != null)
							{
								_label = json["label"].ToString();
							}
						}
						if (json.ContainsKey("type") == true)
						{
							if (json["type"] != null)
							{
								int tmpValue = -1;
								// A non-numeric type makes TryParse write 0, not -1, so the cast
								// yields whatever enum member has value 0.
								int.TryParse(json["type"].ToString(), out tmpValue);
								_type = (EmsBookedAttributeType)tmpValue;
							}
						}
						if (json.ContainsKey("categoryId") == true)
						{
							if (json["categoryId"] != null)
							{
								int tmpValue = -1;
								// A non-numeric categoryId also ends up as 0 rather than -1.
								int.TryParse(json["categoryId"].ToString(), out tmpValue);
								_categoryId = (EmsBookedAttributeCategoryID)tmpValue;
							}
						}
						if (json.ContainsKey("regex") == true)
						{
							if (json["regex"] != null)
							{
								_regex = json["regex"].ToString();
							}
						}
						if (json.ContainsKey("required") == true)
						{
							if (json["required"] != null)
							{
								_required = msUtility.TryParseBool(json["required"].ToString());
							}
						}
						if (json.ContainsKey("possibleValues") == true)
						{
							if (json["possibleValues"] != null)
							{
								var tmpValues = json["possibleValues"] as List<object>;
								if (tmpValues != null)
								{
									// Each element is stored as its text form.
									foreach (object tmpValue in tmpValues)
									{
										_possibleValues.Add(tmpValue == null ? null : tmpValue.ToString());
									}
								}
							}
						}
						if (json.ContainsKey("sortOrder") == true)
						{
							if (json["sortOrder"] != null)
							{
								// TryParse writes straight into the field, so a non-numeric
								// sortOrder turns the -1 default into 0.
								int.TryParse(json["sortOrder"].ToString(), out _sortOrder);
							}
						}
						if (json.ContainsKey("appliesToIds") == true)
						{
							if (json["appliesToIds"] != null)
							{
								var tmpValues = json["appliesToIds"] as List<object>;
								if (tmpValues != null)
								{
									// Same handling as possibleValues; a numeric ID is kept as
									// text.
									foreach (object tmpValue in tmpValues)
									{
										_appliesToIds.Add(tmpValue == null ? null : tmpValue.ToString());
									}
								}
							}
						}
						if (json.ContainsKey("adminOnly") == true)
						{
							if (json["adminOnly"] != null)
							{
								_adminOnly = msUtility.TryParseBool(json["adminOnly"].ToString());
							}
						}
						if (json.ContainsKey("isPrivate") == true)
						{
							if (json["isPrivate"] != null)
							{
								_isPrivate = msUtility.TryParseBool(json["isPrivate"].ToString());
							}
						}
						if (json.ContainsKey("value") == true)
						{
							if (json["value"] != null)
							{
								_value = json["value"].ToString ();
							}
						}
						if (json.ContainsKey("links") == true)
						{
							if (json["links"] != null)
							{
								var tmpValues = json["links"] as List<object>;
								// Each link must be an object with an "href" key; anything else
								// throws and stops parsing.
								foreach (Dictionary<string, object> val in tmpValues)
								{
									_links.Add(val["href"].ToString());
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

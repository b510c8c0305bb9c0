/*
 * Holds every field of a Booked reservation, all set once through the constructor and then
 * read-only, and turns them into a JSON request body by hand. Serialize builds one text fragment
 * per key and joins all sixteen keys in a fixed order, writing optional values that are absent as
 * empty arrays, empty strings or -1 IDs rather than leaving keys out. Free text goes through
 * EscapeJsonString, while IDs and nested objects are inserted exactly as their own text forms give
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace jalrovex.booked
{
	public class msBookedReservationRequest:msIBookedRequest
	{
		/// <summary>
		/// Only the first five parameters are required. Lists and objects are stored by reference,
		/// so changes the caller makes to a passed list before Serialize show up in the output.
		/// </summary>
		public msBookedReservationRequest(
			msBookedUser userId,
			string title,
			msBookedResource resourceId,
			DateTime startDateTime,
			DateTime endDateTime,
			List<msBookedResource> resourcesObject = null,
			List<msBookedRequestAccessory> accessoriesObject = null,
			List<string> customAttributesObject = null,
			string description = "",
			msBookedRecurrenceRule recurrenceRuleObject = null,
			List<msBookedUser> inviteesObject = null,
			List<msBookedUser> participantsObject = null,
			bool allowParticipantsToJoin = false,
			List<string> invitedGuests = null,
			msBookedReminder startReminder = null,
			msBookedReminder endReminder = null
		)
		{
			_userId = userId;
			_title = title;
			_resourceId = resourceId;
			_startDateTime = startDateTime;
			_endDateTime = endDateTime;

			_resourcesObject = resourcesObject;
			_accessoriesObject = accessoriesObject;
			_customAttributesObject = customAttributesObject;
			_description = description;
			_recurrenceRuleObject = recurrenceRuleObject;
			_inviteesObject = inviteesObject;
			_participantsObject = participantsObject;
			_allowParticipantsToJoin = allowParticipantsToJoin;
			_invitedGuests = invitedGuests;
			_startReminder = startReminder;
			
			_endReminder = endReminder;
		}

		private msBookedUser _userId;
		public msBookedUser UserId
		{
			get
			{
				return _userId;
			}
		}


		private string _title;
		public string Title
		{
			get
			{
				return _title;
			}
		}


		private msBookedResource _resourceId;
		public msBookedResource ResourceId
		{
			get
			{
				return _resourceId;
			}
		}


		private DateTime _startDateTime;
		public DateTime StartDateTime
		{
			get
			{
				return _startDateTime;
			}
		}


		private DateTime _endDateTime;
		public DateTime EndDateTime
		{
			get
			{
				return _endDateTime;
			}
		}


		private List<msBookedResource> _resourcesObject = null;
		public List<msBookedResource> ResourcesObject
		{
			get
			{
				return _resourcesObject;
			}
		}


		private List<msBookedRequestAccessory> _accessoriesObject = null;
		public List<msBookedRequestAccessory> AccessoriesObject
		{
			get
			{
				return _accessoriesObject;
			}
		}


		private List<string> _customAttributesObject = null;
		public List<string> CustomAttributesObject
		{
			get
			{
				return _customAttributesObject;
			}
		}


		private string _description = "";
		public string Description
		{
			get
			{
				return _description;
			}
		}


		private msBookedRecurrenceRule _recurrenceRuleObject = null;
		public msBookedRecurrenceRule RecurrenceRuleObject
		{
			get
			{
				return _recurrenceRuleObject;
			}
		}


		private List<msBookedUser> _inviteesObject = null;
		public List<msBookedUser> InviteesObject
		{
			get
			{
				return _inviteesObject;
			}
		}


		private List<msBookedUser> _participantsObject = null;
		public List<msBookedUser> ParticipantsObject
		{
			get
			{
				return _participantsObject;
			}
		}


		private bool _allowParticipantsToJoin = false;
		public bool AllowParticipantsToJoin
		{
			get
			{
				return _allowParticipantsToJoin;
			}
		}


		private List<string> _invitedGuests = null;
		public List<string> InvitedGuests
		{
			get
			{
				return _invitedGuests;
			}
		}


		private msBookedReminder _startReminder = null;
		public msBookedReminder StartReminder
		{
			get
			{
				return _startReminder;
			}
		}


		private msBookedReminder _endReminder = null;
		public msBookedReminder EndReminder
		{
			get
			{
				return _endReminder;
			}
		}

		/// <summary>
		/// Each key/value fragment is prepared separately and then joined below with commas between
		/// them. Adding a key therefore means building its fragment and adding one join line,
		/// keeping the last join line free of a trailing comma.
		/// </summary>
		public string Serialize()
		{
			string outStr = "{";

			string accessoriesAttribute = "\"accessories\":[";
			if (_accessoriesObject != null)
			{
				foreach(msBookedRequestAccessory tmpValue in _accessoriesObject)
				{
					// The accessory's ToString text is inserted without quoting or escaping, so it
					// must already be valid JSON.
					accessoriesAttribute += tmpValue.ToString() + ",";
				}
				// Every element is appended with a trailing comma, and the last comma is cut once
				// the list is non-empty. For example, two accessories give "[A,B," then "[A,B" and
				// finally "[A,B]", while a null or empty list leaves just "[]".
				if (_accessoriesObject.Count > 0)
				{
					accessoriesAttribute = accessoriesAttribute.Substring(0, accessoriesAttribute.Length-1);
				}
			}
			accessoriesAttribute += "]";

			string customAttributesAttribute = "\"customAttributes\":[]";
			string descriptionAttribute = "\"description\":\"" + EscapeJsonString(_description) + "\"";
			// In the format, the escaped colons stay literal whatever the culture's time separator
			// is. No offset, zone or fractional seconds are written, so the DateTime's Kind is
			// lost.
			string endDateTimeAttribute = "\"endDateTime\":\"" + _endDateTime.ToString("yyyy-MM-ddTHH\\:mm\\:ss") + "\"";
			string startDateTimeAttribute = "\"startDateTime\":\"" + _startDateTime.ToString("yyyy-MM-ddTHH\\:mm\\:ss") + "\"";

			string inviteesAttribute = "\"invitees\":[";
			if (_inviteesObject != null)
			{
				foreach (msBookedUser tmpValue in _inviteesObject)
				{
					// The Id is written without quotes or escaping, so it must be numeric text. A
					// null element in the list throws here, and nothing in Serialize catches it.
					inviteesAttribute += tmpValue.Id + ",";
				}
				if (_inviteesObject.Count > 0)
				{
					inviteesAttribute = inviteesAttribute.Substring(0, inviteesAttribute.Length - 1);
				}
			}
			inviteesAttribute += "]";

			string participantsAttribute = "\"participants\":[";
			if (_participantsObject != null)
			{
				foreach (msBookedUser tmpValue in _participantsObject)
				{
					participantsAttribute += tmpValue.Id + ",";
				}
				if (_participantsObject.Count > 0)
				{
					participantsAttribute = participantsAttribute.Substring(0, participantsAttribute.Length - 1);
				}
			}
			participantsAttribute += "]";

			string invitedGuestsAttribute = "\"invitedGuests\":[";
			if (_invitedGuests != null)
			{
				foreach(string tmpValue in _invitedGuests)
				{
					// Guests are the only list written as quoted, escaped JSON strings.
					invitedGuestsAttribute += "\"" + EscapeJsonString(tmpValue) + "\",";
				}
				if (_invitedGuests.Count > 0)
				{
					invitedGuestsAttribute = invitedGuestsAttribute.Substring(0, invitedGuestsAttribute.Length - 1);
				}
			}
			invitedGuestsAttribute += "]";

			string resourceIdAttribute = "";
			if (_resourceId != null)
			{
				resourceIdAttribute = "\"resourceId\":" + _resourceId.ResourcesID;
			}
			else
			{
				// A missing resource is sent as -1 rather than being left out, and userId below
				// follows the same rule.
				resourceIdAttribute = "\"resourceId\":-1";
			}

			string resourcesAttribute = "\"resources\":[";
			if (_resourcesObject != null)
			{
				foreach (msBookedResource tmpResource in _resourcesObject)
				{
					resourcesAttribute += tmpResource.ResourcesID + ",";
				}
				if (_resourcesObject.Count > 0)
				{
					resourcesAttribute = resourcesAttribute.Substring(0, resourcesAttribute.Length - 1);
				}
			}
			resourcesAttribute += "]";

			string recurrenceRuleAttribute = "\"recurrenceRule\":";
			if (_recurrenceRuleObject != null)
			{
				recurrenceRuleAttribute += _recurrenceRuleObject.ToString();
			}
			else
			{
				// With no rule, an empty array is sent in place of the rule object.
				recurrenceRuleAttribute += "[]";
			}

			string titleAttribute = "\"title\":\"" + EscapeJsonString(_title) + "\"";

			string userIdAttribute = "";
			if (_userId != null)
			{
				userIdAttribute = "\"userId\":" + _userId.Id;
			}
			else
			{
				userIdAttribute = "\"userId\":-1";
			}

			// A missing reminder is sent as an empty string, not null. Both reminders use the
			// reminder's own ToString text.
			string startReminderAttribute = "\"startReminder\":" + (_startReminder != null ? _startReminder.ToString() : "\"\"");

			string endReminderAttribute = "\"endReminder\":" + (_endReminder != null ? _endReminder.ToString() : "\"\"");

			// bool.ToString gives "True" or "False", and lowering it produces the JSON literals
			// true or false, which are the only boolean forms JSON accepts.
			string allowParticipationAttribute = "\"allowParticipation\":" + _allowParticipantsToJoin.ToString().ToLower();

			outStr += accessoriesAttribute + ",";
			outStr += customAttributesAttribute + ",";
			outStr += descriptionAttribute + ",";
			outStr += endDateTimeAttribute + ",";
			outStr += startDateTimeAttribute + ",";
			outStr += inviteesAttribute + ",";
			outStr += participantsAttribute + ",";
			outStr += invitedGuestsAttribute + ",";
			outStr += resourceIdAttribute + ",";
			outStr += resourcesAttribute + ",";
			outStr += recurrenceRuleAttribute + ",";
			outStr += titleAttribute + ",";
			outStr += userIdAttribute + ",";
			outStr += startReminderAttribute + ",";
			outStr += endReminderAttribute + ",";
			outStr += allowParticipationAttribute;

			outStr += "}";


			return outStr;
		}

		/// <summary>
		/// Escapes text for placement inside JSON quotes, and null becomes an empty string, so a
		/// null title is sent as "".
		/// </summary>
		internal static string EscapeJsonString(string value)
		{
			if (value == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < 0x20)
						{
							sb.AppendFormat("\\u{0:x4}", (int)c);
						}
						else
						{
							// Characters from 0x20 up, non-ASCII included, are copied unchanged,
							// which JSON strings allow.
							sb.Append(c);
						}
						break;
				}
			}
			return sb.ToString();
		}
	}
}

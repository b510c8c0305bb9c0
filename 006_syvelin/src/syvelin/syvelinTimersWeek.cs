/*
 * Models named weekly schedules and their JSON text form. Each syvelinTimerWeek groups Event
 * entries (a time of day, a days bitmask and a value) under an eight-character key in a
 * SortedDictionary. syvelinTimerWeekCollection holds timers by name. It builds them from a
 * "timers" JSON array through syvelinJson and writes the same shape back in ToString, so its
 * output can be parsed again. Parse errors are caught and logged, and they leave the affected
 * timer with no events or the collection empty.
 */
using System;
using System.Collections.Generic;

namespace syvelin
{
	public class syvelinTimerWeek
	{
		private UInt32 m_tid = 0;
		private UInt32 m_pid = 0;
		private string m_name = "";
		private Boolean m_bEnable = true;
		/// <summary>
		/// The key is HHMMSS in decimal plus two hex digits of the mask; for example, 07:05:00 with
		/// mask 0x3E gives "0705003E". Events with the same time and mask share one list.
		/// </summary>
		private SortedDictionary<string, List<Event>> m_events = new SortedDictionary<string, List<Event>>();

		public syvelinTimerWeek()
		{
		}
		/// <summary>
		/// Copies every Event into new lists, so edits to the copy's events leave the source alone.
		/// </summary>
		public syvelinTimerWeek(syvelinTimerWeek source)
		{
			m_tid = source.m_tid;
			m_pid = source.m_pid;
			m_name = source.m_name;
			m_bEnable = source.m_bEnable;

			foreach (var KeyValue in source.m_events)
			{
				List<Event> srcEvents = KeyValue.Value;
				List<Event> newEvents = new List<Event>();
				for (var i = 0; i < srcEvents.Count; i++)
				{
					newEvents.Add(new Event(srcEvents[i]));
				}
				m_events.Add(KeyValue.Key, newEvents);
			}
		}

		public syvelinTimerWeek(string name, UInt32 tid, Boolean bEnable = true)
		{
			m_tid = tid;
			m_name = name;
			m_bEnable = bEnable;
			m_pid = 0;
		}
		~syvelinTimerWeek()
		{
			DeleteAllEvents();
		}
		public string name
		{
			get { return m_name; }
		}
		public UInt32 tid
		{
			get { return m_tid; }
		}
		public UInt32 pid
		{
			get { return m_pid; }
			set {
				m_pid = value;
			}
		}
		public Boolean enable
		{
			get { return m_bEnable; }
			set { m_bEnable = value;	}
		}
		/// <summary>
		/// Counts keys, not events: two events at the same time and mask count once, and a key
		/// emptied by RemoveEvent(Event) still counts.
		/// </summary>
		public int EventsCount
		{
			get { return m_events.Count; }
		}


		public void BuildFromJsonData(Dictionary<string, object> jsonRoot)
		{
			try
			{
				// Resets events, pid, name and enable first; tid keeps its old value until it is
				// parsed. tid, pid and name are required. enable is optional and true only above
				// zero. events must be present, or the lookup throws.
				DeleteAllEvents();
				m_pid = 0;
				m_name = "";
				m_bEnable = true;
				if (jsonRoot != null)
				{
					if (!jsonRoot.ContainsKey("tid"))
					{
						throw new syvelinException(EError.Failed, "Invalid tid variable");
					}
					m_tid = UInt32.Parse(jsonRoot["tid"].ToString());

					if (!jsonRoot.ContainsKey("pid"))
					{
						throw new syvelinException(EError.Failed, "Invalid pid variable");
					}
					m_pid = UInt32.Parse(jsonRoot["pid"].ToString());

					if (!jsonRoot.ContainsKey("name"))
					{
						throw new syvelinException(EError.Failed, "Invalid id variable");
					}
					m_name = jsonRoot["name"].ToString();

					if(jsonRoot.ContainsKey("enable"))
					{
						m_bEnable = Int32.Parse(jsonRoot["enable"].ToString())>0? true:false;
					}
					List<object> jsonEvents = syvelinJson.GetArray(jsonRoot["events"]);
					for (var i = 0; i < jsonEvents.Count; i++)
					{
						Dictionary<string, object> jsonEvnet = syvelinJson.GetNodeAt(jsonEvents, i);
						// The time string has the key's form: six decimal digits, then the mask as
						// two hex digits, which matches what Event.ToString writes.
						string strTime = jsonEvnet["time"].ToString();
						AddEvent(byte.Parse(strTime.Substring(0, 2)),
								 byte.Parse(strTime.Substring(2, 2)),
								 byte.Parse(strTime.Substring(4, 2)),
								 byte.Parse(strTime.Substring(6, 2), System.Globalization.NumberStyles.HexNumber),
								 jsonEvnet["value"].ToString()
								);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure clears the events but keeps whatever tid, pid and name were already
				// parsed.
				DeleteAllEvents();
				Console.WriteLine(ex);
				Console.WriteLine(jsonRoot.ToString());
			}
		}

		/// <summary>
		/// Replaces only the events and keeps tid, pid, name and enable; one bad entry leaves no
		/// events at all.
		/// </summary>
		public void BuildEventsFromJson(List<object> aJsonEvents)
		{
			try
			{
				DeleteAllEvents();
				for (var i = 0; i < aJsonEvents.Count; i++)
				{
					Dictionary<string, object> jsonEvnet = syvelinJson.GetNodeAt(aJsonEvents, i);
					string strTime = jsonEvnet["time"].ToString();
					AddEvent(byte.Parse(strTime.Substring(0, 2)),
							 byte.Parse(strTime.Substring(2, 2)),
							 byte.Parse(strTime.Substring(4, 2)),
							 byte.Parse(strTime.Substring(6, 2), System.Globalization.NumberStyles.HexNumber),
							 jsonEvnet["value"].ToString()
							);
				}
			}
			catch (Exception ex)
			{
				DeleteAllEvents();
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Returns the new Event; RemoveEvent(Event) needs this instance because it removes by
		/// reference.
		/// </summary>
		public Event AddEvent(byte hour, byte minutes, byte seconds, byte daysMask, string value)
		{
			Event oEvent = new Event(hour, minutes, seconds, daysMask, value);
			string timeKey = oEvent.hour.ToString("D2") + oEvent.minutes.ToString("D2") + oEvent.seconds.ToString("D2") + oEvent.daysMask.ToString("X2");
			if (!m_events.ContainsKey(timeKey))
			{
				m_events.Add(timeKey, new List<Event>());
			}
			m_events[timeKey].Add(oEvent);
			return oEvent;
		}

		/// <summary>
		/// Returns a new list copy, which is empty when no event has exactly that time and mask.
		/// </summary>
		public List<Event> GetEvent(byte hour, byte minutes, byte seconds, byte daysMask)
		{
			List<Event> events = new List<Event>();
			string timeKey = hour.ToString("D2") + minutes.ToString("D2") + seconds.ToString("D2") + daysMask.ToString("X2");
			if (m_events.ContainsKey(timeKey))
			{
				List<Event> foundEvents = m_events[timeKey];
				for (var i = 0; i < foundEvents.Count; i++)
				{
					events.Add(foundEvents[i]);
				}
			}
			return events;
		}
		public void RemoveEvent(byte hour, byte minutes, byte seconds, byte daysMask)
		{
			// Removes every event at this time and mask together with its key.
			string timeKey = hour.ToString("D2") + minutes.ToString("D2") + seconds.ToString("D2") + daysMask.ToString("X2");
			if (m_events.ContainsKey(timeKey))
			{
				List<Event> oEvents = m_events[timeKey];
				oEvents.Clear();
				m_events.Remove(timeKey);
			}
		}
		public void RemoveEvent(Event oEvent)
		{
			string timeKey = oEvent.hour.ToString("D2") + oEvent.minutes.ToString("D2") + oEvent.seconds.ToString("D2") + oEvent.daysMask.ToString("X2");
			if (m_events.ContainsKey(timeKey))
			{
				List<Event> oEvents = m_events[timeKey];
				// Event does not override Equals, so only this exact instance is removed; the key
				// stays, possibly with an empty list.
				oEvents.Remove(oEvent);
			}
		}

		public void DeleteAllEvents()
		{
			foreach (var KeyValue in m_events)
			{
				List<Event> oEvents = KeyValue.Value;
				oEvents.Clear();
			}
			m_events.Clear();
		}

		public List<Event> GetEventsByDaysMask(byte daysMask)
		{
			List<Event> evnets = new List<Event>();
			foreach (var KeyValue in m_events)
			{
				List<Event> oEvents = KeyValue.Value;
				for (var i = 0; i < oEvents.Count; i++)
				{
					Event oEvent = oEvents[i];
					// Matches events whose mask holds every bit of the given mask, so a mask of 0
					// matches every event. Example: an event with 0x3E matches a query of 0x02 but
					// not 0x41.
					if ((oEvent.daysMask& daysMask)==daysMask)
					{
						evnets.Add(oEvent);
					}
				}
			}
			return evnets;
		}

		/// <summary>
		/// Commas are placed so none follows the final event. If the last key holds an empty list,
		/// the previous event's trailing comma is trimmed before the array closes. Name and values
		/// are not escaped.
		/// </summary>
		public override string ToString()
		{
			// enable is written as "1" or "0", which BuildFromJsonData reads back with
			// Int32.Parse.
			string strJson = "{\"tid\":\"" + m_tid.ToString() + "\",\"name\":\"" + m_name+"\",\"enable\":\""+(m_bEnable?1:0).ToString() + "\",\"pid\":\"" + m_pid.ToString() + "\",\"events\":[";
			int n = 0;
			foreach (var KeyValue in m_events)
			{
				List<Event> oEvents = KeyValue.Value;
				n++;
				if (n == m_events.Count)
				{
					int nLast = oEvents.Count - 1;
					for (var i = 0; i < oEvents.Count; i++)
					{
						Event oEvent = oEvents[i];
						if (i == nLast)
						{
							strJson += oEvent;
						}
						else
						{
							strJson += oEvent + ",";
						}
					}
				}
				else
				{
					for (var i = 0; i < oEvents.Count; i++)
					{
						Event oEvent = oEvents[i];
						strJson += oEvent + ",";
					}
				}
			}
			if (strJson.EndsWith(","))
			{
				strJson = strJson.Substring(0, strJson.Length - 1);
			}
			strJson += "]}";
			return strJson;
		}

		public class Event
		{
			private byte _hour = 0;
			private byte _minutes = 0;
			private byte _seconds = 0;
			private byte _daysMask = 0;
			private string _value = "";

			public Event(byte hour, byte minutes, byte seconds, byte daysMask, string value)
			{
				_hour = hour;
				_minutes = minutes;
				_seconds = seconds;
				_daysMask = daysMask;
				_value = value;

			}
			public Event(Event source)
			{
				_hour = source._hour;
				_minutes = source._minutes;
				_seconds = source._seconds;
				_daysMask = source._daysMask;
				_value = source._value;
			}

			public byte hour
			{
				get { return _hour; }
			}
			public byte minutes
			{
				get { return _minutes; }
			}
			public byte seconds
			{
				get { return _seconds; }
			}
			public byte daysMask
			{
				get { return _daysMask; }
			}
			public string value
			{
				get { return _value; }
			}

			public override string ToString()
			{
				return "{\"time\":\"" + hour.ToString("D2") + minutes.ToString("D2") + seconds.ToString("D2") + daysMask.ToString("X2") + "\",\"value\":\"" + value+"\"}";
			}
		}

	}
	public class syvelinTimerWeekCollection
	{
		/// <summary>
		/// Keyed by timer name, which must be unique; the default name and ID are set only through
		/// AddTimerWeek.
		/// </summary>
		private Dictionary<string, syvelinTimerWeek> m_timers = new Dictionary<string, syvelinTimerWeek>();
		private string m_defaultTimer = "";
		private UInt32 m_defaultTimerID = 0;


		public syvelinTimerWeekCollection()
		{
		}

		/// <summary>
		/// Deep-copies each timer; the default timer name and ID are not copied and stay empty and
		/// 0.
		/// </summary>
		public syvelinTimerWeekCollection(syvelinTimerWeekCollection source)
		{
			foreach (var KeyValue in source.m_timers)
			{
				m_timers.Add(KeyValue.Key,new syvelinTimerWeek(KeyValue.Value));
			}
		}

		~syvelinTimerWeekCollection()
		{
			DeleteAllTimersWeek();
		}

		public void BuildFromJsonData(string strJsonData)
		{
			try
			{
				DeleteAllTimersWeek();

				// A timer whose own parse fails is still added. A missing tid leaves its name
				// empty, so a second such entry repeats the empty key, Add throws, and the whole
				// collection is cleared.
				Dictionary<string, object> jsonRoot = syvelinJson.Parse(strJsonData);
				if (jsonRoot != null)
				{
					List<object> jsonTimers = syvelinJson.GetArray(jsonRoot["timers"]);
					for (var i = 0; i < jsonTimers.Count; i++)
					{
						Dictionary<string, object> jsonTimer = syvelinJson.GetNodeAt(jsonTimers, i);
						syvelinTimerWeek oTimer = new syvelinTimerWeek();
						oTimer.BuildFromJsonData(jsonTimer);
						m_timers.Add(oTimer.name, oTimer);
					}
				}
			}
			catch (Exception ex)
			{
				DeleteAllTimersWeek();
				Console.WriteLine(ex);
			}
		}
		public int TimerWeekCount
		{
			get { return m_timers.Count; }
		}

		public void SetParameterID(UInt32 paramterID)
		{
			foreach (var KeyValue in m_timers)
			{
				syvelinTimerWeek oTimerWeek = KeyValue.Value;
				oTimerWeek.pid = paramterID;
			}
		}

		/// <summary>
		/// Returns null and changes nothing, including the default setting, when the name is
		/// already taken.
		/// </summary>
		public syvelinTimerWeek AddTimerWeek(string strUniqueName, UInt32 timerID, bool bDefault = false)
		{
			syvelinTimerWeek oNewTimer = null;
			if (!m_timers.ContainsKey(strUniqueName))
			{
				oNewTimer = new syvelinTimerWeek(strUniqueName, timerID);
				m_timers.Add(strUniqueName, oNewTimer);
				if (bDefault)
				{
					m_defaultTimer = strUniqueName;
					m_defaultTimerID = timerID;
				}
			}
			return oNewTimer;
		}

		public Boolean IsDefaultTimerWeek(string strUniqueName)
		{
			return m_defaultTimer == strUniqueName;
		}
		public Boolean IsDefaultTimerWeek(syvelinTimerWeek timerWeek)
		{
			return m_defaultTimer == timerWeek.name;
		}
		/// <summary>
		/// True only if the timer at that enumeration position is the default; negative or
		/// too-large indexes give false.
		/// </summary>
		public Boolean IsDefaultTimerWeek(int index)
		{
			syvelinTimerWeek timerWeek = null;
			int n = 0;
			foreach (var KeyValue in m_timers)
			{
				timerWeek = KeyValue.Value;
				if (n == index && m_defaultTimer == timerWeek.name)
				{
					return true;
				}
				n++;
			}
			return false;
		}
		public UInt32 GetDefaultTimerID()
		{
			return m_defaultTimerID;
		}

		public syvelinTimerWeek GetTimerWeekByName(string strUniqueName)
		{
			syvelinTimerWeek timer = null;
			if (m_timers.ContainsKey(strUniqueName))
			{
				timer = m_timers[strUniqueName];
			}
			return timer;
		}


		/// <summary>
		/// Positions follow the dictionary's enumeration order, the same walk that
		/// GetAllTimersWeekIDs, GetAllTimersWeekNames and ToString use, so an index matches across
		/// them while the collection is unchanged.
		/// </summary>
		public syvelinTimerWeek GetTimerWeekByIndex(int index)
		{
			syvelinTimerWeek timer = null;
			if (index >= 0 && index < m_timers.Count)
			{
				int n = 0;
				foreach (var KeyValue in m_timers)
				{
					if (n == index)
					{
						return KeyValue.Value;
					}
					n++;
				}
			}
			return timer;
		}

		/// <summary>
		/// Linear scan that returns the first timer with that tid, or null.
		/// </summary>
		public syvelinTimerWeek GetTimerWeekByID(UInt32 tid)
		{
			syvelinTimerWeek timer = null;
			foreach (var KeyValue in m_timers)
			{
				if (KeyValue.Value.tid == tid)
				{
					return KeyValue.Value;
				}
			}
			return timer;
		}

		public UInt32[] GetAllTimersWeekIDs()
		{
			UInt32[] timerWeekIDs = new UInt32[m_timers.Count];
			int n = 0;
			foreach (var KeyValue in m_timers)
			{
				timerWeekIDs[n] = KeyValue.Value.tid;
				n++;
			}
			return timerWeekIDs;
		}

		public string[] GetAllTimersWeekNames()
		{
			string[] timerWeekNames = new string[m_timers.Count];
			int n = 0;
			foreach (var KeyValue in m_timers)
			{
				timerWeekNames[n] = KeyValue.Key;
				n++;
			}
			return timerWeekNames;
		}
		public void RemoveTimerWeek(string strUniqueName)
		{
			// The default name is kept even if this timer was the default.
			if (m_timers.ContainsKey(strUniqueName))
			{
				syvelinTimerWeek oTimer = m_timers[strUniqueName];
				oTimer.DeleteAllEvents();
				m_timers.Remove(strUniqueName);
			}
		}

		public void DeleteAllTimersWeek()
		{
			foreach (var KeyValue in m_timers)
			{
				syvelinTimerWeek oTimer = KeyValue.Value;
				oTimer.DeleteAllEvents();
			}
			m_timers.Clear();
		}

		/// <summary>
		/// An empty collection yields {"timers":[]}; the output has the shape BuildFromJsonData
		/// reads.
		/// </summary>
		public override string ToString()
		{
			string strJson = "{\"timers\":[";
			int nLastIndex = m_timers.Count - 1;
			int n = 0;
			foreach (var KeyValue in m_timers)
			{
				syvelinTimerWeek oTimer = KeyValue.Value;
				if (n == nLastIndex)
				{
					strJson += oTimer;
				}
				else
				{
					strJson += oTimer;
					strJson += ",";
				}
				n++;

			}
			return strJson + "]}";
		}
	}




}

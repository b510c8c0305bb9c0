/*
 * Holds weekly schedules and a date calendar for scenes, and reads and writes them as JSON text. A
 * SceneWeekTimer groups Event entries in a sorted dictionary under an eight-character key built
 * from hour, minute, second and a two-digit hex days mask. The same key is the "time" field that
 * its ToString writes and its JSON builders parse. SceneWeekTimerCollection keeps timers by unique
 * name, loads them from a "timers" array and can mark one as default.
 * SceneWeekTimerCollectionCalendar takes the non-default timers of a collection and assigns
 * calendar dates to them, each date to one timer at most.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace syvelin.Eden
{
    public class SceneWeekTimer
    {
        /// <summary>
        /// One scheduled action: a time of day, a days mask, a mode byte and a value string. Its
        /// fields are set only by the constructors, so an Event does not change after creation.
        /// </summary>
        public class Event
        {
            /// <summary>
            /// Hour, minutes and seconds are stored as given, without range checks.
            /// </summary>
            byte _hour = 0;
            byte _minutes = 0;
            byte _seconds = 0;
            byte _daysMask = 0;
            string _value = "";
            byte _mode = 0;

            public byte hour
            {
                get
                {
                    return _hour;
                }
            }

            public byte minutes
            {
                get
                {
                    return _minutes;
                }
            }

            public byte seconds
            {
                get
                {
                    return _seconds;
                }
            }

            public byte daysMask
            {
                get
                {
                    return _daysMask;
                }
            }

            public byte mode
            {
                get
                {
                    return _mode;
                }
            }

            public string value
            {
                get
                {
                    return _value;
                }
            }

            public Event(byte hour, byte minutes, byte seconds, byte daysMask, byte mode, string value)
            {
                _hour = hour;
                _minutes = minutes;
                _seconds = seconds;
                _daysMask = daysMask;
                _mode = mode;
                _value = value;
            }

            /// <summary>
            /// Field-by-field copy, used by the SceneWeekTimer copy constructor so the copy holds
            /// its own Event objects.
            /// </summary>
            public Event(Event source)
            {
                _hour = source._hour;
                _minutes = source._minutes;
                _seconds = source._seconds;
                _daysMask = source._daysMask;
                _value = source._value;
                _mode = source._mode;
            }

            public override string ToString()
            {
                // An event at 7:05:00 with mask 0x1F is written as
                // {"time":"0705001F","value":"...","mode":"0"}; the time text matches the key
                // built in AddEvent.
                string strTimer = "{\"time\":\"" + hour.ToString("D2") + minutes.ToString("D2") + seconds.ToString("D2") + daysMask.ToString("X2") + "\",\"value\":\"" + value + "\",\"mode\":\"" + mode.ToString() + "\"}";
                return strTimer;
            }
        }

        UInt32 m_tid = 0;
        UInt32 m_pid = 0;
        String m_name = "";
        bool m_bEnable = true;
        /// <summary>
        /// Each key is HHMMSS plus the days mask in two upper-case hex digits, so 7:05:00 on mask
        /// 0x1F is "0705001F". The fixed-width digits make the sorted keys run in time-of-day
        /// order, and each key holds every event added with that time and mask, in insertion order.
        /// </summary>
        SortedDictionary<string, List<Event>> m_events = new SortedDictionary<string, List<Event>>();

        /// <summary>
        /// Used by the collection's BuildFromJsonData, which fills the timer right after creating
        /// it.
        /// </summary>
        public SceneWeekTimer()
        {
        }

        /// <summary>
        /// Deep copy: each event list and each Event is new, so changes to this timer's lists leave
        /// the source untouched.
        /// </summary>
        public SceneWeekTimer(SceneWeekTimer source)
        {
            m_tid = source.m_tid;
            m_pid = source.m_pid;
            m_name = source.m_name;
            m_bEnable = source.m_bEnable;
            foreach (var memberPair in source.m_events)
            {
                List<Event> oList = memberPair.Value;
                List<Event> oEventList = new List<Event>();
                for (int i = 0; i < oList.Count; i++)
                {
                    oEventList.Add(new Event(oList[i]));
                }
                m_events.Add(memberPair.Key, oEventList);
            }
        }

        /// <summary>
        /// pid starts at 0; the collection's SetParameterID sets it later.
        /// </summary>
        public SceneWeekTimer(string name, UInt32 tid, bool bEnable = true)
        {
            m_tid = tid;
            m_name = name;
            m_bEnable = bEnable;
            m_pid = 0;
        }

        ~SceneWeekTimer()
        {
            DeleteAllEvents();
        }

        public string name
        {
            get
            {
                return m_name;
            }
        }
        public UInt32 tid
        {
            get
            {
                return m_tid;
            }
        }
        public UInt32 pid
        {
            get
            {
                return m_pid;
            }
            set
            {
                m_pid = value;
            }
        }
        public bool enable
        {
            get
            {
                return m_bEnable;
            }
            set
            {
                m_bEnable = value;
            }
        }
        /// <summary>
        /// Counts distinct time-and-mask keys, not events: several events with the same key count
        /// once, and a key whose list was emptied by RemoveEvent(Event) still counts.
        /// </summary>
        public int EventsCount
        {
            get
            {
                return m_events.Count;
            }
        }
        /// <summary>
        /// Resets pid, name, enable and the events before reading, but tid keeps its old value
        /// until the "tid" entry is parsed. tid, pid and name are required and throw when absent;
        /// "enable" is optional, and any number above 0 means enabled. On any exception the events
        /// are cleared and the error is printed, while fields already parsed keep their new values.
        /// </summary>
        public void BuildFromJsonData(Dictionary<string, object> jsonRoot)
        {
            try
            {
                DeleteAllEvents();
                m_pid = 0;
                m_name = "";
                m_bEnable = true;
                if (jsonRoot != null)
                {
                    if (!jsonRoot.ContainsKey("tid")) {
                        throw new syvelinException(EError.Failed, "Invalid tid variable");
                    }
                    m_tid = UInt32.Parse(jsonRoot["tid"].ToString());
                    if (!jsonRoot.ContainsKey("pid")) {
                        throw new syvelinException(EError.Failed, "Invalid pid variable");
                    }
                    m_pid = UInt32.Parse(jsonRoot["pid"].ToString());
                    if (!jsonRoot.ContainsKey("name")) {
                        throw new syvelinException(EError.Failed, "Invalid id variable");
                    }
                    m_name = jsonRoot["name"].ToString();
                    if (jsonRoot.ContainsKey("enable")) {
                        m_bEnable = ((int.Parse(jsonRoot["enable"].ToString()) > 0) ? true : false);
                    }

                    // The "events" entry is read without a ContainsKey check, so a missing key
                    // throws and lands in the catch.
                    List<object> jsonEvents = syvelinJson.GetArray(jsonRoot["events"]);
                    for (int i = 0; i < jsonEvents.Count; i++)
                    {
                        Dictionary<string, object> jsonEvent = syvelinJson.GetNodeAt(jsonEvents, i);
                        // time is parsed as HHMMSSDD: "0705001F" gives hour 7, minutes 5, seconds
                        // 0 and days mask 0x1F read as hex. A shorter string makes Substring
                        // throw.
                        string strEvent = jsonEvent["time"].ToString();
                        byte mode = 0;
                        if (jsonEvent.ContainsKey("mode"))
                        {
                            // A missing or unparsable mode stays 0, since TryParse writes 0 on
                            // failure.
                            byte.TryParse(jsonEvent["mode"].ToString(), out mode);
                        }
                        AddEvent(
                            byte.Parse(strEvent.Substring(0, 2)),
                            byte.Parse(strEvent.Substring(2, 2)),
                            byte.Parse(strEvent.Substring(4, 2)),
                            byte.Parse(strEvent.Substring(6, 2), NumberStyles.HexNumber),
                            mode,
                            jsonEvent["value"].ToString()
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                DeleteAllEvents();
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Replaces only the events and keeps tid, pid, name and enable. Entries use the same time,
        /// mode and value format as BuildFromJsonData, and any failure leaves the timer with no
        /// events.
        /// </summary>
        public void BuildEventsFromJson(List<object> aJsonEvents)
        {
            try
            {
                DeleteAllEvents();
                for (int i = 0; i < aJsonEvents.Count; i++)
                {
                    Dictionary<string, object> jsonEvent = syvelinJson.GetNodeAt(aJsonEvents, i);
                    string strEvent = jsonEvent["time"].ToString();
                    byte mode = 0;
                    if (jsonEvent.ContainsKey("mode"))
                    {
                        byte.TryParse(jsonEvent["mode"].ToString(), out mode);
                    }
                    AddEvent(
                        byte.Parse(strEvent.Substring(0, 2)),
                        byte.Parse(strEvent.Substring(2, 2)),
                        byte.Parse(strEvent.Substring(4, 2)),
                        byte.Parse(strEvent.Substring(6, 2), NumberStyles.HexNumber),
                        mode,
                        jsonEvent["value"].ToString()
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
        /// Events that share a key are appended to the same list, so duplicates are kept. The new
        /// Event is returned so a caller can later pass it to RemoveEvent(Event).
        /// </summary>
        public Event AddEvent(byte hour, byte minutes, byte seconds, byte daysMask, byte mode, string value)
        {
            Event oEvent = new Event(hour, minutes, seconds, daysMask, mode, value);
            string strEventKey = oEvent.hour.ToString("D2") + oEvent.minutes.ToString("D2") + oEvent.seconds.ToString("D2") + oEvent.daysMask.ToString("X2");
            if (!m_events.ContainsKey(strEventKey))
            {
                //actions have to be sorted to set the state in the correct order
                m_events.Add(strEventKey, new List<Event>());
            }

            m_events[strEventKey].Add(oEvent);
            return oEvent;
        }

        /// <summary>
        /// Returns a new list holding the events stored under the key built from the time and mask;
        /// an unknown key gives an empty list.
        /// </summary>
        public List<Event> GetEvent(byte hour, byte minutes, byte seconds, byte daysMask, byte mode)
        {
            List<Event> aEvents = new List<Event>();
            string strEventKey = hour.ToString("D2") + minutes.ToString("D2") + seconds.ToString("D2") + daysMask.ToString("X2");
            if (m_events.ContainsKey(strEventKey))
            {
                List<Event> aList = m_events[strEventKey];
                for (int i = 0; i < aList.Count; i++)
                {
                    aEvents.Add(aList[i]);
                }
            }
            return aEvents;
        }
        /// <summary>
        /// Removes the whole key, dropping every event at that time and mask.
        /// </summary>
        public void RemoveEvent(byte hour, byte minutes, byte seconds, byte daysMask, byte mode)
        {
            string strEventKey = hour.ToString("D2") + minutes.ToString("D2") + seconds.ToString("D2") + daysMask.ToString("X2");
            if (m_events.ContainsKey(strEventKey))
            {
                List<Event> aList = m_events[strEventKey];
                aList.Clear();
                m_events.Remove(strEventKey);
            }
        }
        /// <summary>
        /// Removes only this instance from its key's list, found by reference since Event does not
        /// override Equals; the key stays even when its list becomes empty.
        /// </summary>
        public void RemoveEvent(Event oEvent)
        {
            string strEventKey = oEvent.hour.ToString("D2") + oEvent.minutes.ToString("D2") + oEvent.seconds.ToString("D2") + oEvent.daysMask.ToString("X2");
            if (m_events.ContainsKey(strEventKey))
            {
                List<Event> aList = m_events[strEventKey];
                aList.Remove(oEvent);
            }
        }
        /// <summary>
        /// Empties every event list, then removes all keys; tid, pid, name and enable are
        /// untouched.
        /// </summary>
        public void DeleteAllEvents()
        {
            foreach (var memberPair in m_events)
            {
                List<Event> aList = memberPair.Value;
                aList.Clear();
            }
            m_events.Clear();
        }
        /// <summary>
        /// An event matches when its mask contains every bit of daysMask. With event mask 0x03, a
        /// query of 0x01 matches (0x03 &amp; 0x01 = 0x01), but a query of 0x05 does not (0x01 is
        /// not 0x05). A query of 0 matches every event, and results follow key order.
        /// </summary>
        public List<Event> GetEventsByDaysMask(byte daysMask)
        {
            List<Event> aEvents = new List<Event>();
            foreach (var memberPair in m_events)
            {
                List<Event> aList = memberPair.Value;
                for (int i = 0; i < aList.Count; i++)
                {
                    Event oEvent = aList[i];
                    if ((oEvent.daysMask & daysMask) == daysMask)
                    {
                        aEvents.Add(oEvent);
                    }
                }
            }
            return aEvents;
        }
        public override string ToString()
        {
            // Writes tid, name, enable (as 1 or 0) and pid as quoted strings, the header fields
            // that BuildFromJsonData reads back.
            string strTimers = "{\"tid\":\"" + m_tid.ToString() + "\",\"name\":\"" + m_name + "\",\"enable\":\"" + (m_bEnable ? 1 : 0).ToString() + "\",\"pid\":\"" + m_pid.ToString() + "\",\"events\":[";
            int index = 0;
            // A comma follows each event except the very last event of the last key. If the last
            // key's list is empty, the trailing comma is trimmed before the array closes.
            foreach (var memberPair in m_events)
            {
                List<Event> events = memberPair.Value;
                // index counts keys, so the last key is reached when index equals m_events.Count.
                index++;
                if (index == m_events.Count)
                {
                    //last, not comma
                    int lastIndex = events.Count - 1;
                    for (int i = 0; i < events.Count; i++)
                    {
                        Event evt = events[i];
                        if (i == lastIndex)
                        {
                            strTimers += evt;
                        }
                        else
                        {
                            strTimers += evt + ",";
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < events.Count; i++)
                    {
                        Event evt = events[i];
                        strTimers += evt + ",";
                    }
                }
            }
            if (strTimers.EndsWith(","))
            {
                strTimers = strTimers.Substring(0, strTimers.Length - 1);
            }
            strTimers += "]}";
            return strTimers;
        }
    }

    /// <summary>
    /// Timers keyed by their unique name, with one optionally marked as default by name and ID.
    /// </summary>
    public class SceneWeekTimerCollection
    {
        Dictionary<string, SceneWeekTimer> m_timers = new Dictionary<string, SceneWeekTimer>();
        /// <summary>
        /// Name and ID of the default timer, set only by AddTimerWeek with bDefault.
        /// </summary>
        string m_defaultTimer = "";
        UInt32 m_defaultTimerID = 0;

        public SceneWeekTimerCollection()
        {

        }
        /// <summary>
        /// Deep-copies each timer through the SceneWeekTimer copy constructor; the default name and
        /// ID are not copied and start as empty and 0.
        /// </summary>
        public SceneWeekTimerCollection(SceneWeekTimerCollection source)
        {
            if (source != null)
            {
                foreach (var memberPair in source.m_timers)
                {
                    m_timers.Add(memberPair.Key, new SceneWeekTimer(memberPair.Value));
                }
            }
        }

        ~SceneWeekTimerCollection()
        {
            DeleteAllTimersWeek();
        }

        /// <summary>
        /// Clears all timers, then builds one SceneWeekTimer per element of the "timers" array and
        /// stores it under its name. A timer whose own parsing failed is still added, with no
        /// events. A repeated name makes Dictionary.Add throw, and the catch then clears every
        /// timer. The default timer is not set here.
        /// </summary>
        public void BuildFromJsonData(string strJsonData)
        {
            try
            {
                DeleteAllTimersWeek();
                Dictionary<string, object> jsonRoot = syvelinJson.Parse(strJsonData);
                if (jsonRoot != null)
                {
                    List<object> jsonTimers = syvelinJson.GetArray(jsonRoot["timers"]);
                    for (int i = 0; i < jsonTimers.Count; i++)
                    {
                        Dictionary<string, object> jsonTimer = syvelinJson.GetNodeAt(jsonTimers, i);
                        SceneWeekTimer oTimer = new SceneWeekTimer();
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
        public int timerWeekCount
        {
            get
            {
                return m_timers.Count;
            }
        }
        /// <summary>
        /// Writes the same pid into every timer, overwriting values loaded from JSON.
        /// </summary>
        public void SetParameterID(UInt32 paramterID)
        {
            foreach (var memberPair in m_timers)
            {
                SceneWeekTimer timer = memberPair.Value;
                timer.pid = paramterID;
            }
        }
        /// <summary>
        /// Returns null and changes nothing when the name is taken, so bDefault only marks a newly
        /// created timer; a later default replaces the earlier one.
        /// </summary>
        public SceneWeekTimer AddTimerWeek(string strUniqueName, UInt32 timerID, bool bDefault = false)
        {
            SceneWeekTimer timer = null;
            if (!m_timers.ContainsKey(strUniqueName))
            {
                timer = new SceneWeekTimer(strUniqueName, timerID);
                m_timers.Add(strUniqueName, timer);
                if (bDefault)
                {
                    m_defaultTimer = strUniqueName;
                    m_defaultTimerID = timerID;
                }
            }
            return timer;
        }

        public bool IsDefaultTimerWeek(string strUniqueName)
        {
            return m_defaultTimer == strUniqueName;
        }
        public bool IsDefaultTimerWeek(SceneWeekTimer timerWeek)
        {
            return m_defaultTimer == timerWeek.name;
        }
        /// <summary>
        /// An out-of-range index gives null from GetTimerWeekByIndex, and so false here.
        /// </summary>
        public bool IsDefaultTimerWeek(int index)
        {
            SceneWeekTimer value = GetTimerWeekByIndex(index);
            if ((value != null) && (m_defaultTimer == value.name))
            {
                return true;
            }
            return false;
        }
        public UInt32 GetDefaultTimerID()
        {
            return m_defaultTimerID;
        }

        public SceneWeekTimer GetTimerWeekByName(string strUniqueName)
        {
            SceneWeekTimer timer = null;
            if (m_timers.ContainsKey(strUniqueName))
            {
                timer = m_timers[strUniqueName];
            }
            return timer;
        }
        /// <summary>
        /// Walks the dictionary to the index-th entry of its enumeration order, so each lookup
        /// costs up to Count steps; a negative or too-large index returns null.
        /// </summary>
        public SceneWeekTimer GetTimerWeekByIndex(int index)
        {
            SceneWeekTimer timer = null;
            if ((index >= 0) && (index < m_timers.Count))
            {
                int i = 0;
                foreach (var memberPair in m_timers)
                {
                    if (i == index)
                    {
                        return memberPair.Value;
                    }
                    i++;
                }
            }
            return timer;
        }
        /// <summary>
        /// Linear search that returns the first timer with that tid, or null.
        /// </summary>
        public SceneWeekTimer GetTimerWeekByID(UInt32 tid)
        {
            SceneWeekTimer timerWeek = null;
            foreach (var memberPair in m_timers)
            {
                if (memberPair.Value.tid == tid)
                {
                    return memberPair.Value;
                }
            }
            return timerWeek;
        }
        /// <summary>
        /// IDs and names come out in the same dictionary enumeration order, so equal positions in
        /// GetAllTimersWeekIDs and GetAllTimersWeekNames refer to the same timer while the
        /// collection is unchanged.
        /// </summary>
        public UInt32[] GetAllTimersWeekIDs()
        {
            UInt32[] timersID = new UInt32[m_timers.Count];
            int index = 0;
            foreach (var memberPair in m_timers)
            {
                timersID[index] = memberPair.Value.tid;
                index++;
            }
            return timersID;
        }
        public string[] GetAllTimersWeekNames()
        {
            string[] timerNames = new string[m_timers.Count];
            int index = 0;
            foreach (var memberPair in m_timers)
            {
                timerNames[index] = memberPair.Key;
                index++;
            }
            return timerNames;
        }
        /// <summary>
        /// Empties the timer's events before dropping it from the dictionary; a missing name does
        /// nothing.
        /// </summary>
        public void RemoveTimerWeek(string strUniqueName)
        {
            if (m_timers.ContainsKey(strUniqueName))
            {
                SceneWeekTimer timer = m_timers[strUniqueName];
                timer.DeleteAllEvents();
                m_timers.Remove(strUniqueName);
            }
        }
        /// <summary>
        /// Empties each timer's events before clearing the map; the default name and ID are left as
        /// they are.
        /// </summary>
        public void DeleteAllTimersWeek()
        {
            foreach (var memberPair in m_timers)
            {
                SceneWeekTimer timer = memberPair.Value;
                timer.DeleteAllEvents();
            }
            m_timers.Clear();
        }
        /// <summary>
        /// Joins each timer's ToString with commas inside a "timers" array, the shape that
        /// BuildFromJsonData expects.
        /// </summary>
        public override string ToString()
        {
            string strTimers = "{\"timers\":[";
            int lastIndex = m_timers.Count - 1;
            int index = 0;
            foreach (var memberPair in m_timers)
            {
                SceneWeekTimer timer = memberPair.Value;
                if (index == lastIndex)
                {
                    strTimers += timer;
                }
                else
                {
                    strTimers += timer + ",";
                }
                index++;
            }
            strTimers += "]}";
            return strTimers;
        }
    }


    /// <summary>
    /// Assigns calendar dates to timers by tid. m_timers maps tid to name, and m_timersIndex keeps
    /// tids in the order AddTimer first saw them, for index-based access. m_days maps each
    /// "YYYYMMDD" date to the one tid that owns it, and m_daysID lists each tid's dates;
    /// SetTimerDay keeps m_days and m_daysID consistent.
    /// </summary>
    public class SceneWeekTimerCollectionCalendar
    {
        Dictionary<UInt32, string> m_timers = new Dictionary<UInt32, string>();
        List<UInt32> m_timersIndex = new List<UInt32>();
        Dictionary<string, UInt32> m_days = new Dictionary<string, UInt32>();
        Dictionary<UInt32, List<string>> m_daysID = new Dictionary<UInt32, List<string>>();

        public SceneWeekTimerCollectionCalendar()
        {

        }
        /// <summary>
        /// Copies every map and list, including each tid's date list, so the copy can change
        /// without touching the source.
        /// </summary>
        public SceneWeekTimerCollectionCalendar(SceneWeekTimerCollectionCalendar source)
        {

            if (source != null)
            {
                m_timers = new Dictionary<uint, string>();
                m_timersIndex = new List<uint>();
                m_days = new Dictionary<string, uint>();
                m_daysID = new Dictionary<uint, List<string>>();

                foreach (var memberPair in source.m_timers)
                {
                    m_timers.Add(memberPair.Key, memberPair.Value);
                }
                foreach (UInt32 index in source.m_timersIndex)
                {
                    m_timersIndex.Add(index);
                }
                foreach (var memberPair in source.m_days)
                {
                    m_days.Add(memberPair.Key, memberPair.Value);
                }
                foreach (var memberPair in source.m_daysID)
                {
                    List<string> oList = new List<string>();
                    foreach (string item in memberPair.Value)
                    {
                        oList.Add(item);
                    }
                    m_daysID.Add(memberPair.Key, oList);
                }
            }
        }

        /// <summary>
        /// Adds every timer except the collection's default, in the collection's index order, so
        /// index positions here skip the default timer.
        /// </summary>
        public SceneWeekTimerCollectionCalendar(SceneWeekTimerCollection collectionTimers)
        {
            for (int i = 0; i < collectionTimers.timerWeekCount; i++)
            {
                SceneWeekTimer timerWeek = collectionTimers.GetTimerWeekByIndex(i);
                if (timerWeek != null)
                {
                    if (!collectionTimers.IsDefaultTimerWeek(timerWeek))
                    {
                        AddTimer(timerWeek.tid, timerWeek.name);
                    }
                }
            }
        }
        ~SceneWeekTimerCollectionCalendar()
        {
            RemoveAllTimers();
        }

        /// <summary>
        /// A null or empty string changes nothing and keeps the current days; otherwise all days
        /// are cleared and reloaded from the "timers" array of tid and days entries. Days are
        /// stored only for tids already added with AddTimer. Any exception, such as a missing tid
        /// or a malformed date, clears every day.
        /// </summary>
        public void BuildDaysFromJsonData(string strJsonData)
        {
            try
            {
                Dictionary<string, object> jsonRoot = null;
                if (!String.IsNullOrEmpty(strJsonData))
                {
                    RemoveAllDays();
                    jsonRoot = syvelinJson.Parse(strJsonData);
                }
                if (jsonRoot != null)
                {
                    // The "timers" key is read directly, so its absence throws and clears all
                    // days.
                    List<object> jsonTimers = syvelinJson.GetArray(jsonRoot["timers"]);
                    for (int i = 0; i < jsonTimers.Count; i++)
                    {
                        //{"tid":"12870", "days":["20201231"]},
                        Dictionary<string, object> jsonTimer = syvelinJson.GetNodeAt(jsonTimers, i);
                        if (jsonTimer != null)
                        {
                            if (!jsonTimer.ContainsKey("tid"))
                            {
                                throw new syvelinException(EError.Failed, "tid not found");
                            }
                            UInt32 tid = UInt32.Parse(jsonTimer["tid"].ToString());
                            if (jsonTimer.ContainsKey("days"))
                            {
                                List<object> jsonDays = syvelinJson.GetArray(jsonTimer["days"]);
                                for (int j = 0; j < jsonDays.Count; j++)
                                {
                                    string strDate = jsonDays[j].ToString();    //YYYYMMDD
                                    if (!string.IsNullOrEmpty(strDate))
                                    {
                                        // "20201231" splits into year 2020, month 12 and day 31.
                                        SetTimerDay(tid, UInt16.Parse(strDate.Substring(0, 4)), byte.Parse(strDate.Substring(4, 2)), byte.Parse(strDate.Substring(6, 2)));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RemoveAllDays();
                Console.WriteLine(ex);
            }
        }

        public int timerWeekCount
        {
            get
            {
                return m_timers.Count;
            }
        }

        public void RemoveAllTimers()
        {
            m_timers.Clear();
            m_timersIndex.Clear();
            m_days.Clear();
            m_daysID.Clear();
        }
        /// <summary>
        /// Keeps the timers and their index order; SetTimerDay recreates the date lists when days
        /// are set again.
        /// </summary>
        public void RemoveAllDays()
        {
            m_days.Clear();
            m_daysID.Clear();
        }
        /// <summary>
        /// A repeated tid only renames the timer and keeps its index position and dates.
        /// </summary>
        public void AddTimer(UInt32 tid, string name)
        {
            if (!m_timers.ContainsKey(tid))
            {
                m_timers.Add(tid, name);
                m_timersIndex.Add(tid);
                m_daysID.Add(tid, new List<string>());
            }
            else
            {
                m_timers[tid] = name;
            }
        }
        /// <summary>
        /// Returns a copy, so a caller can change it without affecting the calendar.
        /// </summary>
        public Dictionary<UInt32, string> GetTimers()
        {
            Dictionary<UInt32, string> oTimers = new Dictionary<UInt32, string>();
            foreach (var memberPair in m_timers)
            {
                oTimers.Add(memberPair.Key, memberPair.Value);
            }
            return oTimers;
        }
        public List<string> GetTimerDays(UInt32 tid)
        {
            //return list in format YYYYMMDD
            List<string> oDays = new List<string>();
            if (m_daysID.ContainsKey(tid))
            {
                List<string> list = m_daysID[tid];
                for (int i = 0; i < list.Count; i++)
                {
                    oDays.Add(list[i]);
                }
            }
            return oDays;
        }
        /// <summary>
        /// Converts the stored YYYYMMDD strings of the timer at that index position to DateTime
        /// values; an out-of-range index gives an empty list.
        /// </summary>
        public List<DateTime> GetTimerDaysByIndex(int index)
        {
            List<DateTime> oDays = new List<DateTime>();
            if ((index >= 0) && (index < m_timersIndex.Count))
            {
                if (m_daysID.ContainsKey(m_timersIndex[index]))
                {
                    List<string> list = m_daysID[m_timersIndex[index]];
                    for (int i = 0; i < list.Count; i++)
                    {
                        //YYYYMMDD
                        DateTime date = new DateTime(int.Parse(list[i].Substring(0, 4)), int.Parse(list[i].Substring(4, 2)), int.Parse(list[i].Substring(6, 2)));
                        oDays.Add(date);
                    }
                }
            }
            return oDays;
        }
        /// <summary>
        /// Unknown tids are ignored. Setting 2020-12-31 for tid 5 and then for tid 7 removes
        /// "20201231" from tid 5's list, points m_days at 7 and adds the date to tid 7's list.
        /// Setting it again for tid 7 adds no duplicate.
        /// </summary>
        public void SetTimerDay(UInt32 tid, UInt16 year, byte month, byte day)
        {
            if (m_timers.ContainsKey(tid))
            {
                string strDay = year.ToString("D4") + month.ToString("D2") + day.ToString("D2");
                if (!m_days.ContainsKey(strDay))
                {
                    m_days.Add(strDay, tid);
                }
                else
                {
                    // A date belongs to one timer only, so it is moved out of the previous
                    // timer's m_daysID list.
                    UInt32 oldTid = m_days[strDay];
                    if ((oldTid != tid) && m_daysID.ContainsKey(oldTid))
                    {
                        m_daysID[oldTid].Remove(strDay);
                    }
                    m_days[strDay] = tid;
                }
                List<string> list = null;
                // The list can be missing after RemoveAllDays, which clears m_daysID while keeping
                // the timers.
                if (!m_daysID.ContainsKey(tid))
                {
                    list = new List<string>();
                    list.Add(strDay);
                    m_daysID.Add(tid, list);
                }
                else
                {
                    list = m_daysID[tid];
                    if (!list.Contains(strDay))
                    {
                        list.Add(strDay);
                    }
                }
            }
        }
        /// <summary>
        /// index is a position in m_timersIndex; out-of-range values are ignored.
        /// </summary>
        public void SetTimerDayByIndex(int index, DateTime date)
        {
            if ((index >= 0) && (index < m_timersIndex.Count))
            {
                SetTimerDay(m_timersIndex[index], (UInt16)date.Year, (byte)date.Month, (byte)date.Day);
            }
        }

        /// <summary>
        /// Names come out in m_timers enumeration order, not through m_timersIndex.
        /// </summary>
        public string[] GetAllWeekTimersNames()
        {
            string[] timerNames = new string[m_timers.Count];
            int index = 0;
            foreach (var memberPair in m_timers)
            {
                timerNames[index] = memberPair.Value;
                index++;
            }
            return timerNames;
        }
        /// <summary>
        /// Returns an empty string for an index outside m_timersIndex.
        /// </summary>
        public string GetWeekTimerNameByIndex(int index)
        {
            if ((index >= 0) && (index < m_timersIndex.Count))
            {
                return m_timers[m_timersIndex[index]];
            }
            return "";
        }
        /// <summary>
        /// Writes each timer as {"tid":"5","days":[20201231,20210101]}, with the tid quoted and the
        /// days as unquoted digits; a timer with no date list gets an empty array.
        /// </summary>
        public override string ToString()
        {
            string strTimers = "{\"timers\":[";
            int lastIndex = m_timers.Count - 1;
            int index = 0;
            foreach (var memberPair in m_timers)
            {
                strTimers += "{\"tid\":\"" + memberPair.Key.ToString() + "\",\"days\":[";
                List<string> days = null;
                if (m_daysID.ContainsKey(memberPair.Key))
                {
                    days = m_daysID[memberPair.Key];
                }
                if (days != null)
                {
                    if (days.Count > 0)
                    {
                        int lastIndexDay = days.Count - 1;
                        for (int i = 0; i < days.Count; i++)
                        {
                            strTimers += days[i];
                            if (i != lastIndexDay)
                            {
                                strTimers += ",";
                            }
                        }
                    }
                }
                // The last timer closes without a comma, so the outer array has commas only
                // between timers.
                if (index == lastIndex)
                {
                    strTimers += "]}";
                }
                else
                {
                    strTimers += "]},";
                }
                index++;
            }
            strTimers += "]}";
            return strTimers;
        }
    }
}

/*
 * Records which calendar days belong to which timer week, keyed by tid. Three dictionaries share
 * the state: m_timers maps tid to name, m_days maps a day key YYYYMMDD to the one tid that owns
 * it, and m_daysID lists each tid's day keys. SetTimerDay keeps the last two in step, so a day
 * moved to another timer leaves the old timer's list. Timers must be added, from a
 * syvelinTimerWeekCollection or through AddTimer, before days, since days for unknown tids are
 * ignored. BuildDaysFromJsonData reads the same timers/tid/days JSON shape that ToString writes.
 */
using System;
using System.Collections.Generic;


namespace syvelin
{
    public class syvelinTimerWeekCollectionCalendar
    {
        //—Members-——//
        private Dictionary<uint, string> m_timers = new Dictionary<uint, string>();
        private Dictionary<string, uint> m_days = new Dictionary<string, uint>();
        private Dictionary<uint, List<string>> m_daysID = new Dictionary<uint, List<string>>();
        //—-Lifetime-——//
        public syvelinTimerWeekCollectionCalendar()
        {

        }
        public syvelinTimerWeekCollectionCalendar(syvelinTimerWeekCollection collectionTimers)
        {
            for (int t = 0; t < collectionTimers.TimerWeekCount; t++)
            {
                syvelinTimerWeek tw = collectionTimers.GetTimerWeekByIndex(t);
                if (tw != null)
                {
                    // Null entries and weeks that IsDefaultTimerWeek accepts are skipped, so only
                    // the remaining timers can later receive days.
                    if (!collectionTimers.IsDefaultTimerWeek(tw)) AddTimer(tw.tid, tw.name);
                }
            }
        }

        public syvelinTimerWeekCollectionCalendar(syvelinTimerWeekCollectionCalendar source)
        {

        }
        ~syvelinTimerWeekCollectionCalendar()
        {
            RemoveAllTimers();
        }
        //—-Methods-——//
        //--FOR CALENDAR
        public void BuildDaysFromJsonData(string strJsonData)
        {
            try
            {
                // Days are cleared but timers are kept, so the JSON can only assign days to tids
                // already added.
                RemoveAllDays();
                Dictionary<string, object> Data = syvelinJson.Parse(strJsonData);
                if (Data != null)
                {
                    List<object> Timers = syvelinJson.GetArray(Data["timers"]);
                    for (int t = 0; t < Timers.Count; t++)
                    {
                        Dictionary<string, object> Timer = syvelinJson.GetNodeAt(Timers, t);
                        if (Timer != null)
                        {
                            // A timer without a tid aborts the whole load, and the catch below
                            // then clears all days, so a bad entry leaves no partial result.
                            if (!Timer.ContainsKey("tid")) throw new syvelinException(EError.Failed, "tid not found");
                            uint tid = uint.Parse(Timer["tid"].ToString());
                            if (Timer.ContainsKey("days"))
                            {
                                List<object> Days = syvelinJson.GetArray(Timer["days"]);
                                for (int d = 0; d < Days.Count; d++)
                                {
                                    // Each day must be at least eight characters: 0-3 year, 4-5
                                    // month, 6-7 day. Shorter or non-numeric text throws, which
                                    // clears every day.
                                    string strDay = Days[d].ToString();
                                    if (!String.IsNullOrEmpty(strDay))
                                    {
                                        SetTimerDay(
                                        tid,
                                        ushort.Parse(strDay.Substring(0, 4)),//YYYY
                                        byte.Parse(strDay.Substring(4, 2)),//MM
                                        byte.Parse(strDay.Substring(6, 2)));//DD
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception E)
            {
                RemoveAllDays();
                Console.WriteLine(E);
            }
        }
        public int TimerWeekCount
        {
            get { return m_timers.Count; }
        }
        //--REMOVE
        public void RemoveAllTimers()
        {
            m_timers.Clear();
            m_days.Clear();
            m_daysID.Clear();
        }
        public void RemoveAllDays()
        {
            m_days.Clear();
            m_daysID.Clear();
        }
        //--======CALENDAR
        //----TIMERS
        public void AddTimer(uint tid, string name)
        {
            // A new tid gets an empty day list; an existing tid is only renamed and keeps its
            // days.
            if (!m_timers.ContainsKey(tid))
            {
                m_timers.Add(tid, name);
                m_daysID.Add(tid, new List<string>());
            }
            else
            {
                m_timers[tid] = name;
            }
        }
        public Dictionary<uint, string> GetTimers()
        {
            // Returns a copy, so callers cannot change the internal map through it.
            Dictionary<uint, string> Daux = new Dictionary<uint, string>();
            foreach (KeyValuePair<uint, string> K in m_timers)
            {
                Daux.Add(K.Key, K.Value);
            }
            return Daux;
        }
        public List<string> GetTimerDays(uint tid)
        {
            List<string> D = new List<string>();
            // An unknown tid gives an empty list; for a known tid the result is also a copy.
            if (m_daysID.ContainsKey(tid))
            {
                List<string> Laux = m_daysID[tid];
                for (int d = 0; d < Laux.Count; d++) D.Add(Laux[d]);
            }
            return D;
        }
        //----DAYS
        public void SetTimerDay(uint tid, ushort year, byte month, byte day)
        {
            if (m_timers.ContainsKey(tid))
            {
                // D4/D2/D2 zero padding gives the fixed eight-digit key that BuildDaysFromJsonData
                // slices; a month of 3 becomes 03.
                string strDay = year.ToString("D4") + month.ToString("D2") + day.ToString("D2");
                //Day Set
                if (!m_days.ContainsKey(strDay)) m_days.Add(strDay, tid);
                else
                {
                    uint oldTid = m_days[strDay];
                    // If another timer owned this day, the day is dropped from that timer's list,
                    // so it appears in exactly one list.
                    if (oldTid != tid && m_daysID.ContainsKey(oldTid)) m_daysID[oldTid].Remove(strDay);
                    m_days[strDay] = tid;
                }
                //Day id for tid
                List<string> L = null;
                // RemoveAllDays also clears m_daysID, including the empty lists AddTimer created,
                // so a missing list is recreated here.
                if (!m_daysID.ContainsKey(tid))
                {
                    L = new List<string>();
                    L.Add(strDay);
                    m_daysID.Add(tid, L);
                }
                else
                {
                    L = m_daysID[tid];
                    if (!L.Contains(strDay)) L.Add(strDay);
                }
            }
        }
        public string[] GetAllTimersWeekNames()
        {
            // Names come out in the dictionary's enumeration order, not sorted.
            string[] Names = new string[m_timers.Count];
            int index = 0;
            foreach (KeyValuePair<uint, string> K in m_timers)
            {
                Names[index] = K.Value;
                index++;
            }
            return Names;
        }
        //=========================================================================
        public override string ToString()
        {
            // Each tid is written as a quoted string and each day key as bare digits. An empty
            // timer map gives {"timers":[]}, because iLast is -1 and the loop never runs.
            string strJson = "{\"timers\":[";
            int iLast = m_timers.Count - 1;
            int i = 0;
            foreach (KeyValuePair<uint, string> K in m_timers)
            {
                //Timer
                strJson += "{\"tid\":\"" + K.Key.ToString() + "\",\"days\":[";
                //Days
                List<string> Days = null;
                if (m_daysID.ContainsKey(K.Key)) Days = m_daysID[K.Key];
                if (Days != null)
                {
                    if (Days.Count > 0)
                    {
                        int iLastDay = Days.Count - 1;
                        for (int d = 0; d < Days.Count; d++)
                        {
                            strJson += Days[d];
                            if (d != iLastDay) strJson += ",";
                        }
                    }
                }
                // The last timer closes without a trailing comma; every other timer adds one.
                if (i == iLast) { strJson += "]}"; } else { strJson += "]},"; }
                i++;
            }
            strJson += "]}";
            return strJson;
        }
    }
}

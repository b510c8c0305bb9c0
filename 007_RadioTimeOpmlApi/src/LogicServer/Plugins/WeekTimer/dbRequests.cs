using System;
using System.Collections.Generic;
using System.Globalization;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using SQLite;

namespace LogicServer.Plugins.WeekTimer
{
    /// <summary>
    /// Week timer storage over one shared static connection (set by the constructor): per week timer and
    /// component the "enable" flag and the JSON events list the panel sends with timer_set, and per
    /// component reference the calendar of days the timer is limited to.
    /// </summary>
    public class dbRequests
    {
        [Table("timers")]
        public class timerRecord
        {
            [PrimaryKey, AutoIncrement, Column("_id")]
            public int Id { get; set; }
            public string weekUid { get; set; }
            public string componentUid { get; set; }
            public string enable { get; set; }
            public string events { get; set; }
            public DateTime lastchange { get; set; }
        }

        [Table("calendar")]
        public class calendarRecord
        {
            [PrimaryKey, AutoIncrement, Column("_id")]
            public int Id { get; set; }
            public string componentReference { get; set; }
            public string days { get; set; }
            public DateTime lastchange { get; set; }
        }

        public static SQLiteAsyncConnection db;

        public dbRequests(SQLiteAsyncConnection pDB)
        {
            db = pDB;
            CreateTable();
        }

        public void CreateTable()
        {
            try
            {
                db.CreateTableAsync<timerRecord>().Wait();
                db.CreateTableAsync<calendarRecord>().Wait();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// One record per component that has a timer in this week timer.
        /// </summary>
        public List<timerRecord> getCompoenentsInWeekTimer(EVEParameter pWeek)
        {
            List<timerRecord> rlist = new List<timerRecord>();
            try
            {
                string query = "SELECT * FROM timers where weekUid=? group by componentUid";
                rlist = db.QueryAsync<timerRecord>(query, ((GarvoTix.Component)pWeek).uid).Result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return rlist;
        }

        /// <summary>
        /// The stored timer as the tail of a timer_get message ("enable":..,"events":[..]}), or "" when none.
        /// </summary>
        public string getTimerForCompoenentID(EVEParameter pWeek, string pComponentUid)
        {
            try
            {
                string query = "SELECT * FROM timers where weekUid=? and componentUid=?";
                List<timerRecord> lr = db.QueryAsync<timerRecord>(query, ((GarvoTix.Component)pWeek).uid, pComponentUid).Result;
                if (lr.Count > 0)
                {
                    return recordToJSON(pWeek, lr[0]);
                }
                return "";
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return "";
            }
        }

        public string recordToJSON(EVEParameter pWeek, timerRecord r)
        {
            string j = "\"enable\":\"" + r.enable + "\",";
            j = j + "\"events\":" + r.events;
            j = j + "}";
            return j;
        }

        /// <summary>
        /// Replaces the timer of the component in this week timer. Returns "0" or the error message.
        /// </summary>
        public string setTimerForCompoenentID(string pWeekUid, string pComponentUid, string pEnable, string pEvents)
        {
            try
            {
                db.ExecuteAsync("delete from timers where weekUid=? and componentUid=?", pWeekUid, pComponentUid).Wait();

                timerRecord t = new timerRecord();
                t.weekUid = pWeekUid;
                t.componentUid = pComponentUid;
                t.enable = pEnable;
                t.events = pEvents;
                t.lastchange = DateTime.Now;
                db.InsertAsync(t).Wait();
                return "0";
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return e.Message;
            }
        }

        /// <summary>
        /// Every event of the week timer whose component exists. An event's "time" is "HHMMSSmm": mm is the
        /// hex mask, bit 0 the event's enable flag, bits 1-7 the days Monday..Sunday; the event is enabled
        /// when both its flag and the timer's "enable" are on.
        /// </summary>
        public List<TimerItem> getTimers(string pWeekUid)
        {
            List<TimerItem> li = new List<TimerItem>();
            List<timerRecord> lr = new List<timerRecord>();
            try
            {
                lr = db.QueryAsync<timerRecord>("SELECT * FROM timers where weekUid=?", pWeekUid).Result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            foreach (timerRecord r in lr)
            {
                EVEParameter component = GarvoTix.PlugIn.globalComponentList.searchUID(r.componentUid) as EVEParameter;
                if (component == null) continue;
                try
                {
                    foreach (JToken ev in JArray.Parse(r.events))
                    {
                        string time = (string)ev["time"];
                        int mask = int.Parse(time.Substring(6, 2), NumberStyles.HexNumber);
                        TimerItem ti = new TimerItem();
                        ti.component = component;
                        ti.componentUID = r.componentUid;
                        ti.value = (string)ev["value"];
                        ti.hour = int.Parse(time.Substring(0, 2));
                        ti.minutes = int.Parse(time.Substring(2, 2));
                        ti.days = mask >> 1;
                        ti.enabled = r.enable == "1" && (mask & 1) == 1;
                        li.Add(ti);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
            return li;
        }

        /// <summary>
        /// The days (JSON list of "MM/dd/yyyy 00:00:00") the component's timers are limited to; "[]" when none.
        /// </summary>
        public static string getCalendarForCompoenentID(string pComponentReference)
        {
            try
            {
                List<calendarRecord> lr = db.QueryAsync<calendarRecord>("SELECT * FROM calendar where componentReference=?", pComponentReference).Result;
                if (lr.Count > 0 && !string.IsNullOrEmpty(lr[0].days))
                {
                    return lr[0].days;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return "[]";
        }

        public static void setCalendarCompoenentID(string pComponentReference, string pDays)
        {
            try
            {
                db.ExecuteAsync("delete from calendar where componentReference=?", pComponentReference).Wait();

                calendarRecord c = new calendarRecord();
                c.componentReference = pComponentReference;
                c.days = pDays;
                c.lastchange = DateTime.Now;
                db.InsertAsync(c).Wait();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// The timers of the component in every week timer.
        /// </summary>
        public static List<timerRecord> getAllTimersForCompoenentID(string pComponentUid)
        {
            try
            {
                return db.QueryAsync<timerRecord>("SELECT * FROM timers where componentUid=?", pComponentUid).Result;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return new List<timerRecord>();
        }

        /// <summary>
        /// Stores the records, each replacing the timer of its component in its week timer.
        /// </summary>
        public static void setAllTimersForCompoenentID(List<timerRecord> pTimers)
        {
            try
            {
                foreach (timerRecord t in pTimers)
                {
                    db.ExecuteAsync("delete from timers where weekUid=? and componentUid=?", t.weekUid, t.componentUid).Wait();
                }
                foreach (timerRecord t in pTimers)
                {
                    t.lastchange = DateTime.Now;
                    db.InsertAsync(t).Wait();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
    }
}

/*
 * Stores force timers in a SQLite table named "timers" through one static async connection. Each
 * row holds a component UID, start and end times and a value. Constructing a dbRequests sets that
 * connection and creates the table, so this must happen before any static method runs. The static
 * methods block on each async call with Wait or Result. They insert rows, read a component's
 * timers as ForceTimerModel objects, and read rows as TimerItem objects bound to the live
 * component parameter. They can also replace every timer of a component.
 */
using Logic.Components.EVE;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LogicServer.Plugins.ForceTimer
{
    public class dbRequests
    {
        /// <summary>
        /// The Id property is stored in column _id and is filled in by SQLite on insert, so new
        /// records leave it at 0.
        /// </summary>
        [Table("timers")]
        public class timerRecord
        {
            [PrimaryKey, AutoIncrement, Column("_id")]
            public int Id { get; set; }
            public string value { get; set; }
            public string componentUID { get; set; }
            public DateTime start { get; set; }
            public DateTime end { get; set; }
            public DateTime lastchange { get; set; }
        }

        /// <summary>
        /// Null until a constructor runs; each construction replaces it for every caller of the
        /// static methods.
        /// </summary>
        public static SQLiteAsyncConnection db;

        public dbRequests(SQLiteAsyncConnection pDB)
        {
            db = pDB;
            CreateTable();
        }

        public string addTimer(string pWeekCalendarUid, string pComponentUid, string pDays, string pEnabled, string pTime, string pValue)
        {
            timerRecord t = new timerRecord();
            t.lastchange = DateTime.Now;
           
            t.componentUID = pComponentUid;
            // Wait blocks the calling thread until the insert finishes.
            db.InsertAsync(t).Wait();
            return("");
        }

        public void CreateTable()
        {
            try
            {
                db.CreateTableAsync<timerRecord>();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine(ex.Message);
                
            }
        }

        /// <summary>
        /// Inserts one row, stamping lastchange with the current local time. Errors go to the
        /// console and the method returns an empty string either way, so a caller cannot tell
        /// success from failure.
        /// </summary>
        public static string setTimerForCompoenentID(string pComponentUid,DateTime start,DateTime end,string value)
        {
            try
            {
                timerRecord t = new timerRecord();
               
                t.componentUID = pComponentUid;
                t.start = start;
                t.end = end;
                t.value = value;
                t.lastchange = DateTime.Now;
                db.InsertAsync(t).Wait();
               
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            return ("");
        }

        public string timerRecordToJSON(timerRecord r)
        {
            string json="";
            string events = "\"enable\":\"";
            string value = "\"events\":";

            json = json + events + value;
            json += "}";
            return (json);
        }

        public static List<ForceTimerModel> getAllTimersForCompoenentID(string pComponentUID)
        {
            List<ForceTimerModel> li = new List<ForceTimerModel>();
            string query = "SELECT * FROM timers where componentUid=?";
            try
            {
                // The UID is bound to the ? placeholder, and Result blocks until the query
                // completes.
                List<timerRecord> lr = db.QueryAsync<timerRecord>(query, pComponentUID).Result;
                foreach (timerRecord r in lr)
                {
                    ForceTimerModel m = new ForceTimerModel(r.start, r.end, r.value,r.componentUID);
                    li.Add(m);
                }
                return (li);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            // A failed query gives null, while a component with no rows gives an empty list, so
            // callers must check for both.
            return (null);
        }


        public static List<TimerItem> getThisMinuteTimers()
        {  
                
                List<TimerItem> li = new List<TimerItem>();
                DateTime today = DateTime.Now;
                // Drops the seconds but keeps the milliseconds, so 10:15:42.300 becomes
                // 10:15:00.300.
                today = today.AddSeconds(-today.Second);
            string query = "SELECT * FROM timers WHERE start >= ? or end >= ? order by start asc ";
            try
                {
                    // Both placeholders receive the same day-level string in yyyy-MM-dd form, so
                    // the time of day does not affect which rows are selected.
                    List<timerRecord> lr = db.QueryAsync<timerRecord>(query, today.ToString("yyyy-MM-dd"), today.ToString("yyyy-MM-dd")).Result;
                    foreach (timerRecord r in lr)
                    {
                    // Each row's component UID is resolved to a live parameter, and a TimerItem is
                    // built for it; rows come back ordered by start.
                    EVEParameter p = EVESuperBase.searchByParameterId(r.componentUID);
                    TimerItem m = new TimerItem(p,r.start,r.end, r.value);
                        li.Add(m);
                    }
                    return (li);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }



           
            return (null);
        }


        public static void setAllTimersForCompoenentID(string pComponentUID, List<ForceTimerModel> timersList)

        {
            //delete anyway
            string query = "delete from timers  where componentUID=?";
            // Removes every stored timer of the component before the loop re-inserts the given
            // list, so the list replaces the stored set; an empty list leaves the component with
            // no timers.
            List<timerRecord> lr = db.QueryAsync<timerRecord>(query, pComponentUID).Result;    

            foreach (ForceTimerModel m in timersList)
            {
                // Each insert is a separate blocking call, and a failing insert is only logged, so
                // the loop continues with the remaining timers.
                setTimerForCompoenentID(pComponentUID, m.StartDate, m.EndDate, m.Value);
            }
        }
    }
}

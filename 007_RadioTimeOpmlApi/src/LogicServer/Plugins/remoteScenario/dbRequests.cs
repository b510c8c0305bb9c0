/*
 * Stores one JSON scenario string per component uid in dataTable on a shared async SQLite
 * connection. The data can be read back as a string, a record list or parsed scenario items. Every
 * call blocks on the async API with Result or Wait, so each method returns only after the database
 * work finishes. Errors are caught, printed to the console and turned into a return value, except
 * in recordToJSON and recordToScenarioItemList.
 */
using SQLite;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections.Generic;
using Mono.Data.Sqlite;

using Logic.Components;

using Newtonsoft.Json;
using GarvoTix;
using System.Security.Cryptography.X509Certificates;

        

namespace LogicServer.Plugins.remoteScenario
{
    public class dbRequests
    {
        /// <summary>
        /// Supplied by the caller and shared; this class never closes it.
        /// </summary>
        public SQLiteAsyncConnection db;

        public dbRequests(SQLiteAsyncConnection pDB)
       {
           db = pDB;
           CreateTable();           
        }

        public void CreateTable()
        {

            try
            {
                // sqlite-net builds dataTable from the attributes on record, creating the table if
                // it is missing.
                db.CreateTableAsync<record>();                
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Row mapping: _id is an auto-increment key, Uid names the component and data holds the
        /// scenario JSON as text.
        /// </summary>
        [Table("dataTable")]
        public class record
        {
            [PrimaryKey, AutoIncrement, Column("_id")]
            public int Id
            {
                get;
                set;
            }
            public string Uid
            {
                get;
                set;
            }
            public string data
            {
                get;
                set;
            }
            public DateTime lastchange
            {
                get;
                set;
            }
        }
        



    /// <summary>
    /// Replaces the scenario for pUid by deleting every row with that Uid and then inserting a new
    /// row stamped with local time. It returns "0" on success or the exception message on failure,
    /// so callers must compare against "0". The delete and insert are separate statements, so a
    /// failure after the delete leaves the uid with no row.
    /// </summary>
    public string setScenarioForCompoenentID(string pUid, string pData)
    {
            try
            {
                //delete old record
                string query = "delete from dataTable  where Uid=? ";            
                // Deleting first keeps one row per Uid, as long as every write goes through this
                // method.
                List<record> avg = db.QueryAsync<record>(query, pUid).Result;

                record p = new record();
                p.Uid = pUid;
                p.data = pData;
                p.lastchange = System.DateTime.Now;
                db.InsertAsync(p).Wait();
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
    /// Returns the data of the first row matching pUid, or "" when none exists or the query fails,
    /// so an empty result looks the same as an error.
    /// </summary>
    public string getScenarioForCompoenentID(string pUid)
        {
            try
            {
                string query = "SELECT * FROM dataTable where Uid=?";            
                List<record> avg = db.QueryAsync<record>(query, pUid).Result;
                // The loop returns on its first pass, so only avg[0] is ever read.
                for (int i = 0; i < avg.Count; i++)
                {
                    record p = avg[i];
                    return p.data;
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
        

    /// <summary>
    /// Casts pWeek to GarvoTix.Component and returns the rows for its uid, which GROUP BY Uid
    /// collapses to at most one. A failed cast or query is logged and yields an empty list.
    /// </summary>
    public List<record> getCompoenentsInWeekTimer(Logic.Components.EVE.EVEParameter pWeek)
    {
            List<record> rlist = new List<record>();
            try
            {                
                string query = "SELECT * FROM dataTable where Uid=? group by Uid ";            
                List<record> avg = db.QueryAsync<record>(query, ((GarvoTix.Component)pWeek).uid).Result;                
                for (int i = 0; i < avg.Count; i++)
                {
                    record p = avg[i];
                    rlist.Add(p);
                }            
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return rlist;
    }

    /// <summary>
    /// Appends the stored data after a "records" key and a closing brace; e.g. data [1,2] gives
    /// "records":[1,2]} with no opening brace.
    /// </summary>
    public string recordToJSON(Logic.Components.EVE.EVEParameter pWeek, record r)
    {
        string j = "";
        string n = "\"records\":";
        n = n + r.data;

        j = j + n;
        j = j + "}";
        return j;
    }
    
    /// <summary>
    /// Takes the uid from a cast to GarvoTix.Component and returns the first matching row's data.
    /// It returns "" on no match, a failed cast or a query error.
    /// </summary>
    public string getScenarioForCompoenentID(Logic.Components.EVE.EVEParameter pUid)
        {
            try
            {
                string query = "SELECT * FROM dataTable where Uid=? ";            
                List<record> avg = db.QueryAsync<record>(query, ((GarvoTix.Component)pUid).uid).Result;                
                if (avg.Count > 0)
                {
                    record p = avg[0];
                    return p.data;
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

        /// <summary>
        /// Expects r to be a JSON array of objects with pid and value fields; each element becomes
        /// one item in the same order. An empty r (no scenario stored) gives an empty list. Invalid
        /// JSON or a non-array throws, since nothing here catches it.
        /// </summary>
        public List<global::remoteScenario.remoteScenarioItem> recordToScenarioItemList(string r)
        {            
            dynamic jsomObject = JsonConvert.DeserializeObject<dynamic>(r);
            List<global::remoteScenario.remoteScenarioItem> output = new List<global::remoteScenario.remoteScenarioItem>();
            if (jsomObject != null)
            foreach (dynamic item in jsomObject)
            {                                
                string _componentUID = item.pid;
                string _value = item.value;
                global::remoteScenario.remoteScenarioItem rsItem = new global::remoteScenario.remoteScenarioItem()
                {
                    componentUID = _componentUID,
                    value = _value
                };
                output.Add(rsItem);
            }
            
            return output;
        }
    
    
    }
}

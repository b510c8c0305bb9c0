/*
 * Reads chart series from a SQLite file of meter recordings. Each reader method picks the rows for
 * one hard-coded sid and turns them into a list of doubles. The constructor loads the Chart plugin
 * config and opens plugins/Chart/config/data.sqlite beside the entry assembly; every reader shares
 * that one connection in dataDB until Dispose. Day series take the raw pi readings over 24 hours
 * and pad them with zeros. Week, month and year series take the ee reading at each qualifying
 * midnight and return the differences between neighbouring readings, using DateTimeSQLite to
 * format the range bounds for the raw SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SQLite;
using System.Reflection;
using Newtonsoft.Json;
using GarvoTix;

namespace LogicServer.Plugins.Chart.DataReader
{
    /// <summary>
    /// Instances hold the SQLite file open until Dispose; no method reopens the connection after
    /// Dispose has run.
    /// </summary>
    public class EnergyData : IDisposable
    {
        /// <summary>
        /// Public, so callers can query it directly. It is opened once in the constructor and
        /// closed only by Dispose.
        /// </summary>
        public SQLiteConnection dataDB;

        #region config

        /// <summary>
        /// Target of the JSON deserialization in the constructor, so its field names must match the
        /// keys in the config text.
        /// </summary>
        private class PluginConfig
        {
            public string configFileVersion = null;
            public string error = null;
            public string description = null;
            public string pluginStatus = null;

        }
        PluginConfig pluginConfig;
        #endregion

        public void Dispose()
        {
            dataDB.Dispose();
        }

        public EnergyData()  
        {
            // Default config JSON passed to PlugIn.loadPluginConfig with the config directory;
            // whatever string that call returns is deserialized into pluginConfig.
            string t = "{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"Area_Plugin\",\"pluginStatus\":\"disabled\"}";
            // Paths are built from the entry assembly's folder, not the working directory, so the
            // same database file is used wherever the process is started.
            string assyDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location); 

            string directoryQuery23 = Path.Combine(assyDir, "plugins", "Chart", "config");

            pluginConfig = JsonConvert.DeserializeObject<PluginConfig>(PlugIn.loadPluginConfig(directoryQuery23, t));

        // Creating the folder before opening the connection lets sqlite-net create data.sqlite on
        // first run instead of failing on a missing directory.
        if (!Directory.Exists(directoryQuery23)) Directory.CreateDirectory(directoryQuery23);
            string datafile = Path.Combine(directoryQuery23, "data.sqlite");
            try
            {
                // The false argument turns off tick storage, so DateTime columns are written and
                // read as text; the strftime filters in the week, month and year queries work on
                // that text.
                dataDB = new SQLiteConnection(datafile, false);
            }
            catch(Exception e)
            {
                // The failure is logged and rethrown, so a constructor that cannot open the file
                // fails and never hands out an instance without a connection.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                throw;
            }            
        }

        /// <summary>
        /// Returns the pi values of sid 00000547 from d to d plus one day, in timestamp order. The
        /// list is padded at the end with zeros to at least 288 entries. Longer results are
        /// returned unchanged, and gaps inside the day are not filled.
        /// </summary>
        public List<double> readOneDayEnergyProductionFromDate(DateTime d)
        {            
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddDays(1);
            // sqlite-net translates this LINQ filter into SQL. Because toDate is included, a row
            // stamped exactly at the following midnight is returned too.
            var query = dataDB.Table<recordData>().Where(v => v.timestamp >= fromDate && v.timestamp <= toDate && v.sid == "00000547").OrderBy(v => v.timestamp);
            List<recordData> records = query.ToList<recordData>();
            List<double> data = new List<double>();            
            foreach (recordData r in records)
            {                
                data.Add((double)r.pi);
            }

            // Example: 200 rows give 200 values followed by 88 zeros, and no rows give 288 zeros.
            while(data.Count < 288)
            {
                data.Add(0);
            }
                        
            return data;
        }
        /// <summary>
        /// Same query and padding as the production day reader but for sid 00000912. Each pi value
        /// is negated, e.g. 150 becomes -150, so this series has the opposite sign to production.
        /// </summary>
        public List<double> readOneDayEnergyConsumptionFromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddDays(1);
            var query = dataDB.Table<recordData>().Where(v => v.timestamp >= fromDate && v.timestamp <= toDate && v.sid == "00000912").OrderBy(v => v.timestamp);
            List<recordData> records = query.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                data.Add((-1) * (double)r.pi);
            }

            while (data.Count < 288)
            {
                data.Add(0);
            }

            return data;
        }
        /// <summary>
        /// Builds the bound strings used in the strftime('%s', ?) comparisons. Each field is
        /// zero-padded to at least two digits, with '-', ' ', ':' and '.' separators. Nothing is
        /// cut: 5 ms prints as "05" and 250 ms as "250", since the width of 2 only pads.
        /// </summary>
        public string DateTimeSQLite(DateTime datetime)
        {
            string sqliteDatetime = "{0,2:00}-{1,2:00}-{2,2:00} {3,2:00}:{4,2:00}:{5,2:00}.{6,2:00}";
            return string.Format(sqliteDatetime, datetime.Year, datetime.Month, datetime.Day, datetime.Hour, datetime.Minute, datetime.Second, datetime.Millisecond);            
        }
        /// <summary>
        /// Returns differences of the cumulative ee reading for sid 00000547 over seven days from
        /// d. Only rows stamped exactly at midnight count, checked in SQL through strftime and
        /// again in C# through TimeOfDay.
        /// </summary>
        public List<double> readOneWeekEnergyProductionFromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddDays(7);

            String from = DateTimeSQLite(fromDate); 
            String to = DateTimeSQLite(toDate);
            
            // strftime('%s') compares epoch seconds and BETWEEN is inclusive. With d at midnight,
            // both d and d plus seven days qualify, giving up to eight readings and seven
            // differences.
            String query = "SELECT * FROM recordings WHERE sid='00000547' and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";
            
            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                // Repeats the midnight test on the mapped DateTime, so a row counts only if the
                // parsed value is also exactly midnight.
                if(r.timestamp.TimeOfDay.TotalSeconds == 0) 
                    data.Add((double)r.ee);
            }

            // Each entry becomes next minus current, in place and in ascending index order, so
            // data[i + 1] is still a raw reading when it is read. Example: readings 100, 112, 130
            // become 12, 18, 130, and the trailing raw 130 is removed below.
            for(int i=0;i<data.Count-1;i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            // The guard keeps RemoveAt from throwing on an empty result; a single reading leaves
            // an empty list.
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }

        /// <summary>
        /// Weekly difference series for sid 00000912, built exactly like the production one; unlike
        /// the day consumption reader, values are not negated.
        /// </summary>
        public List<double> readOneWeekEnergyConsumptionPTFromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddDays(7);

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);

            String query = "SELECT * FROM recordings WHERE sid='00000912' and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";

            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }

        /// <summary>
        /// Weekly difference series for sid 00005717, computed with the same steps as the other
        /// weekly readers.
        /// </summary>
        public List<double> readOneWeekEnergyConsumptionP1FromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddDays(7);

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);
            
            String query = "SELECT * FROM recordings WHERE sid='00005717' and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";
  
            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }

        /// <summary>
        /// Monthly difference series for sid 00000547. The end is d.AddMonths(1), which clamps to
        /// the last day of a shorter month, so a start on day 31 can end on day 28, 29 or 30.
        /// </summary>
        public List<double> readOneMonthEnergyProductionFromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddMonths(1);            

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);

            // With d at midnight, every midnight from d through the same day next month is
            // included. A 30-day month gives 31 readings and 30 differences.
            String query = "SELECT * FROM recordings WHERE sid='00000547' and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";

            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }

        /// <summary>
        /// Monthly difference series for sid 00000912, built exactly like the monthly production
        /// series.
        /// </summary>
        public List<double> readOneMonthEnergyConsumptionPTFromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddMonths(1);

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);

            String query = "SELECT * FROM recordings WHERE sid='00000912' and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";

            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }

        /// <summary>
        /// Monthly difference series for sid 00005717, same steps as the other monthly readers.
        /// </summary>
        public List<double> readOneMonthEnergyConsumptionP1FromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddMonths(1);

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);

            String query = "SELECT * FROM recordings WHERE sid='00005717' and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";

            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }


        /// <summary>
        /// Yearly series for sid 00000547 with one reading per month. Only rows at midnight on day
        /// 06 pass the SQL filter, so each difference spans one day-06 to day-06 month.
        /// </summary>
        public List<double> readOneYearEnergyProductionFromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddYears(1);

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);

            // If d is midnight on day 06, the inclusive range holds thirteen such midnights,
            // giving twelve differences; any other start day gives twelve readings and eleven
            // differences.
            String query = "SELECT * FROM recordings WHERE sid='00000547' and strftime('%d', timestamp)='06' and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";

            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }

        /// <summary>
        /// Yearly series for sid 00000912, with the same day-06 midnight filter and difference
        /// steps.
        /// </summary>
        public List<double> readOneYearEnergyConsumptionPTFromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddYears(1);

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);

            String query = "SELECT * FROM recordings WHERE sid='00000912' and strftime('%d', timestamp)='06'  and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";

            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }

        /// <summary>
        /// Yearly series for sid 00005717, with the same day-06 midnight filter and difference
        /// steps.
        /// </summary>
        public List<double> readOneYearEnergyConsumptionP1FromDate(DateTime d)
        {
            DateTime fromDate = d;
            DateTime toDate = fromDate.AddYears(1);

            String from = DateTimeSQLite(fromDate);
            String to = DateTimeSQLite(toDate);
            
            String query = "SELECT * FROM recordings WHERE sid='00005717' and strftime('%d', timestamp)='06'  and strftime('%H', timestamp)='00' and strftime('%M', timestamp)='00' and strftime('%S', timestamp)='00' and strftime('%s', timestamp) BETWEEN strftime('%s', ?) AND strftime('%s', ?) ";

            List<recordData> avg = dataDB.Query<recordData>(query, from, to);
            List<recordData> records = avg.ToList<recordData>();
            List<double> data = new List<double>();
            foreach (recordData r in records)
            {
                if (r.timestamp.TimeOfDay.TotalSeconds == 0)
                    data.Add((double)r.ee);
            }

            for (int i = 0; i < data.Count - 1; i++)
            {
                data[i] = data[i + 1] - data[i];
            }
            if (data.Count > 0)
                data.RemoveAt(data.Count - 1);

            return data;
        }


    }
}

/*
 * Turns a running total parameter into a resettable partial count, where partial equals the total
 * minus a stored offset. configure blocks on a query to the shared SQLite database for the latest
 * offset saved for the total's uid, then subscribes to changes of total and reset. Each total
 * change pushes total minus offset into partial. A true reset queues a new offset row on the base
 * object's insert queue, stamps reset_date, adopts the current total as the offset and sets
 * partial to zero. baseObject, total and partial must be assigned before configure runs.
 */
using System;
using System.Collections.Concurrent;
using Logic.Components.EVE;
using Partial;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvoTix;
using Partial_Plugin;
using Newtonsoft.Json;

namespace Partial
{
    public class widgetFunction : Logic.Components.WidgetBase, IDisposable
    {

        
        /// <summary>
        /// Owning base component; supplies the db connection, the insert queue and debug output.
        /// </summary>
        public Partial_Base baseObject;

        // The evceptions thrown in this are handled through the throw mechanism. Root functions must catch this appropriately.
        public EVEParameter total;
        public EVEParameter reset;
        public EVEParameter reset_date;
        public EVEParameter partial;

        /// <summary>
        /// Amount subtracted from total; -1 until configure reads it, then the stored offset, or 0
        /// when no row exists or the query fails.
        /// </summary>
        double offsetValue = -1;



        #region Constructors
        public void Dispose()
        {

        }


        #endregion

        #region Properties

        /// <summary>
        /// Row of the "info" table: one per reset, holding the total's value at reset time, indexed
        /// by date and uid so the newest row per uid can be fetched.
        /// </summary>
        [Table("info")]
        public class record
        {
            [PrimaryKey, AutoIncrement, Column("_id")]
            public int Id { get; set; }

            [Indexed(Name = "dateIndex", Order = 1, Unique = false)]
            public DateTime date { get; set; }

            [Indexed(Name = "uidIndex",Order =2,Unique =false)]
            public string uid { get; set; }

            public double offset { get; set; }
        }
        #endregion

        public void configure()
        {



            if (this.total!=null)
            {
                // Blocks on the database read, which also restores reset_date to the stored reset
                // time.
                this.offsetValue = this.readUidOffset(this.total.uid);

                this.total.Change += this.Total_Change;
                // partial is used whenever total is set, so both must be configured together.
                this.partial.sendIfEqual = true;
            }
            if (this.reset != null)
            {
                this.reset.Change += this.reset_Change;
            }

        }






        private void Total_Change(object sender, ComponentChangeEventArgs ca)
        {

            try
            {

                // Example: total 1250 with stored offset 1000 gives partial 250.
                double newvalue = this.total.getValueAsDouble() - this.offsetValue;
                this.partial.updateValue(newvalue);


            }
            catch (GarvoTix.ValueNotReady e)
            {
                // ValueNotReady goes back to whoever raised the change; other exceptions are only
                // logged.
                throw e;
            }
            catch (Exception e)
            {

                Console.WriteLine("Partial exception " + e.Message);
                
            }
        }

        private void reset_Change(object sender, ComponentChangeEventArgs ca)
        {
            try
            {
                EVEParameter reset = (EVEParameter)sender;



                // Only a true value resets; false changes are ignored.
                if (reset.getValueAsBoolean())
                {
                    this.baseObject.EVEdebug(this.mainComponent.uid, null);


                    // Queues the total's current value for persistence; the row is written later
                    // by the base's recorder thread.
                    this.writeUidOffset(this.total);

                    if (this.reset_date != null)
                        this.reset_date.updateValue(DateTime.Now);

                    // Later total changes subtract this; resetting at 1250 makes a next total of
                    // 1260 yield 10.
                    this.offsetValue = this.total.getValueAsDouble();
                    this.partial.updateValue("0");

                }

            }
            catch (Exception e) { }
        }


        private double readUidOffset(string uid)
        {
            try
            {
                // Newest row for the uid by date; the ? binds uid as a parameter.
                String query = "SELECT *  FROM info WHERE uid=? order by date desc limit 1";

                Task<List<Partial.widgetFunction.record>> t =  this.baseObject.db.QueryAsync<Partial.widgetFunction.record>(query, uid);
                
                // Blocks the calling thread until the query completes; a failed query surfaces as
                // an exception caught below.
                t.Wait();
                List<Partial.widgetFunction.record> res = t.Result;

                if (res.Count>0)
                {
                    Partial.widgetFunction.record r = res[0];
                    this.offsetValue = r.offset;
                    if (this.reset_date != null)
                        this.reset_date.updateValue(r.date);

                    return r.offset;


                }

                // No stored reset for this uid, so partial tracks the full total.
                return 0;



            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                this.offsetValue = 0;
                
            }

            return 0;
        }

        private void writeUidOffset(EVEParameter p)
        {

            try
            {
                double offset = p.getValueAsDouble();
                record r = new record();
                r.uid = p.uid;
                r.date = DateTime.Now;
                r.offset = offset;

                // Enqueued rather than inserted here; Partial_Base.queueInsert dequeues and writes
                // it.
                this.baseObject.insertQueue.Enqueue(r);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }
    }
}

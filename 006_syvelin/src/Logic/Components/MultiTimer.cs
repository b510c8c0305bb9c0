/*
 * Runs timed message sequences described by a text macro. updateInfo parses the root's val
 * attribute. Lines before the first line starting with M form one sequence, which runs at once.
 * Each M or MESSAGE line opens another sequence, which stays stopped until a message matching its
 * second word arrives. newMessage starts such a sequence by rebuilding its items from the stored
 * macro, with an optional repeat. RESTART reparses the last info, and STOPALL stops and empties
 * every sequence. A one-second timer compares each item's time with the clock and sends the item's
 * message to the output named in the item.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Timers;
using GarvoTix;

namespace Logic.Components
{
    /// <summary>
    /// One scheduled send: at timeValue, msg goes to the output named dest.
    /// </summary>
    public class sequenceItem
    {
        public DateTime timeValue;
        public string dest;
        public string msg;
    }
    /// <summary>
    /// message is the trigger text and macro the raw lines from its M line on, joined by carriage
    /// returns. mode is RESTART (a new trigger rebuilds the schedule) or IGNORE (a trigger while
    /// started is skipped). repeat is the number of passes over the item lines still to add.
    /// </summary>
    public class sequenceOfTime
    {
        public string macro;
        public string mode = "RESTART";
        public bool started = false;
        public string message ="";
        public int repeat = 0;
        public List<sequenceItem> items = new List<sequenceItem>();

    }
    public class MultiTimer : GarvoTix.Component, IDisposable
    {
        public void Dispose()
        {
            everySecond.Dispose();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread once init or start has started the timer.
        /// </summary>
        private System.Timers.Timer everySecond = new System.Timers.Timer();
        private List<sequenceOfTime> sequences = new List<sequenceOfTime>();
        /// <summary>
        /// Previous tick rounded down to the second; default means no tick yet.
        /// </summary>
        private DateTime lastTick;

        public override string execute(string info = null)
        {

            value = inputs[0].getValue();
            outputs[0].setValue(value);
            Console.WriteLine("Switch changed" + value.ToString());

            return "";
        }
        public override int init(GarvoTix.PlugIn p)
        {
            originalUID = "MultiTimer";
            name = "MultiTimer";
            company = "RENDAVO";
            version = "1.0";
            data = "22/12/2012";
            // Reparses lastInfoReceived before the timer starts; updateInfo does nothing when it
            // is null.
            newMessage("RESTART", null);
            everySecond.Interval = 1000;
            // Removing the handler before adding it keeps a single subscription when init runs
            // more than once.
            everySecond.Elapsed -= new ElapsedEventHandler(OnTimedEvent);
            everySecond.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            everySecond.Start();
            return base.init(p);
        }
        private static DateTime RoundToSecond(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {

            DateTime dt = default(DateTime);

            dt = DateTime.Now;
            // Drops the milliseconds; sub-millisecond ticks remain, and Convert.ToInt32 below
            // rounds the second differences to whole seconds.
            dt = dt.AddMilliseconds(-dt.Millisecond);
            // gap is the seconds since the previous tick, so seconds skipped by a late tick are
            // still covered; ticks at 10:00:00 and 10:00:03 give gap 3 and fire items due at
            // 10:00:01 to 10:00:03. The first tick uses gap 1.
            int gap = (lastTick == default(DateTime)) ? 1 : Convert.ToInt32((dt - lastTick).TotalSeconds);
            lastTick = dt;

            int i = 0;

            foreach (sequenceOfTime seq in sequences)
            {
                if (seq.started == true)
                {
                    foreach (sequenceItem item in seq.items)
                    {

                        DateTime NoFracDT = item.timeValue;
                        int diff = Convert.ToInt32((dt - NoFracDT).TotalSeconds);
                        // Items stay in the list after firing, but a later tick cannot fire them
                        // again, because their diff is then at least the new gap.
                        if (diff >= 0 && diff < gap)
                        { 
                            GarvoTix.Connector con1 = searchOutputByName(item.dest);
                            if (con1 != null)
                                con1.sendMessage(item.msg);
                        }
                        i++;
                    }
                }
            }
            Console.WriteLine(dt);
        }

        public override void inChanged(object sender, GarvoTix.PropertyChangeEventArgs ca)
        {
            GarvoTix.Connector con = (GarvoTix.Connector)sender;
            GarvoTix.Component comp = con.component;
            Console.WriteLine("COMPONENT Switch inChanged: " + comp.uid + " " + con.name);
            execute("");
        }
        public override int start()
        {
            Console.WriteLine("MultiTimer Start");
            // Resetting lastTick gives the first tick after a restart a gap of 1, so items due
            // while stopped are not sent.
            lastTick = default(DateTime);
            everySecond.Start();
            return 0;

        }
        public override void updateValue(object newValue, GarvoTix.Component comp, bool physical, long msDelay = 0, long msStayTime = 0, bool? valueAfterStayTime = null)
        {

            string newVal = newValue.ToString().ToUpper();
            // Compares as upper-case text; on a difference the raw newValue is stored and set on
            // the first output.
            if (newVal != value.ToString().ToUpper())
            {
                value = newValue;

                outputs[0].setValue(value);

            }
        }
        public override string updateInfo(string newInfo)
        {
            if (newInfo != null)
            {

                lastInfoReceived = newInfo;
                XmlDocument XMLdoc = new XmlDocument();
                try
                {
                    XMLdoc.LoadXml(string.Format(newInfo));

                    // The sequence before any M line starts out started, so its items run as soon
                    // as the info is parsed.
                    sequenceOfTime seq = new sequenceOfTime();
                    seq.started = true;
                    foreach (XmlElement node in XMLdoc.ChildNodes)
                    {
                        sequences.Clear();
                        string newVal = node.GetAttribute("val");
                        string[] msglist = System.Text.RegularExpressions.Regex.Split(newVal, "\r");

                        int l = 0;
                        // Stops at the first non-empty line whose first letter is M in either
                        // case; empty lines are skipped first, so Substring never sees an empty
                        // string.
                        while (l < msglist.Length && (msglist[l].Length == 0 || msglist[l].ToUpper().Substring(0, 1) != "M"))
                        {
                            string entryLine = msglist[l];
                            string[] entryItem = System.Text.RegularExpressions.Regex.Split(entryLine, " ");
                            
                            entryItem[0] = entryItem[0].ToUpper();

                            // Lines with fewer than two words are ignored. F and O lines need six
                            // words: kind, hours, minutes, seconds, output and message. For
                            // example, "F 7 30 0 OUT1 ON" schedules ON to OUT1 at 07:30:00 today;
                            // a shorter line throws and is caught below.
                            if (entryItem.Length >= 2)
                            {
                                if ((entryItem[0] == "F") || (entryItem[0] == "FIXED"))
                                {
                                    // Midnight today plus the given parts; values are not
                                    // range-checked, so "F 25 0 0 ..." lands at 01:00 tomorrow.
                                    DateTime dt = new DateTime(DateTime.Today.Ticks);

                                    int hours = Convert.ToInt16(entryItem[1]);
                                    int minutes = Convert.ToInt16(entryItem[2]);
                                    int seconds = Convert.ToInt16(entryItem[3]);


                                    dt = dt.AddHours(hours);
                                    dt = dt.AddMinutes(minutes);
                                    dt = dt.AddSeconds(seconds);
                                    sequenceItem si = new sequenceItem();
                                    si.timeValue = dt;
                                    si.dest = entryItem[4];
                                    si.msg = entryItem[5];
                                    seq.items.Add(si);
                                }
                                if ((entryItem[0] == "O") || (entryItem[0] == "OFFSET"))
                                {
                                    // An offset counts from now for the first item and from the
                                    // previous item otherwise, so "O 0 0 10 ..." after an item at
                                    // 07:30:00 lands at 07:30:10.
                                    DateTime dt;
                                    if (seq.items.Count == 0)
                                        dt = DateTime.Now;
                                    else
                                        dt = seq.items[seq.items.Count - 1].timeValue;

                                    int hours = Convert.ToInt16(entryItem[1]);
                                    int minutes = Convert.ToInt16(entryItem[2]);
                                    int seconds = Convert.ToInt16(entryItem[3]);


                                    dt = dt.AddHours(hours);
                                    dt = dt.AddMinutes(minutes);
                                    dt = dt.AddSeconds(seconds);
                                    sequenceItem si = new sequenceItem();
                                    si.timeValue = dt;
                                    si.dest = entryItem[4];
                                    si.msg = entryItem[5];
                                    seq.items.Add(si);
                                }
                            }
                            l++;
                        }
                        // From the first M line on, every line, the M lines included, is appended
                        // to the macro of the sequence opened last; the items of these sequences
                        // are only built when their message arrives.
                        while(l<msglist.Length)
                        {

                            string entryLine = msglist[l];
                            {
                                string[] entryItem = System.Text.RegularExpressions.Regex.Split(entryLine, " ");
                                entryItem[0] = entryItem[0].ToUpper();
                                if ((entryItem[0] == "M") || (entryItem[0] == "MESSAGE"))
                                {
                                    // The sequence in progress is stored before a new one opens,
                                    // so the pre-M sequence comes first even with no items; the
                                    // last one is stored after the loop.
                                    sequences.Add(seq);
                                    seq = new sequenceOfTime();
                                    // An M line needs a second word, the trigger text.
                                    seq.message = entryItem[1];
                                    seq.started = false;
                                }
                                seq.macro += entryLine + "\r";
                            }
                            l++;
                        } 
                        
                        sequences.Add(seq);


                    }
                    Console.WriteLine(newInfo);
                }
                catch (Exception err)
                {
                    Console.Write(err.Message);
                }


            }
            return "";
        }
        public override int stop()
        {
            everySecond.Stop();
            return 0;

        }
        public override void newMessage(string s, Connector con, long msDelay = 0)
        {
            // RESTART and STOPALL are handled first and are then also matched against sequence
            // trigger texts below.
            if (s == "RESTART")
            {
                updateInfo(lastInfoReceived);
            }
            if (s == "STOPALL")
            {
                // The macros are kept, so a later trigger rebuilds a stopped sequence.
                foreach (sequenceOfTime seq in sequences)
                {
                    seq.started = false;
                    seq.items.Clear();
                }
            }
            foreach (sequenceOfTime seq in sequences)
            {
                if (seq.message == s)
                {
                    // A stopped sequence always starts; a started one restarts only in RESTART
                    // mode.
                    if (seq.started == false || seq.mode == "RESTART")
                    {
                        seq.started = true;
                        string[] msglist = System.Text.RegularExpressions.Regex.Split(seq.macro, "\r");
                        // The first macro line is the M line; a third word sets the mode, as in "M
                        // DOOR IGNORE". Any other third word means RESTART, and a two-word line
                        // keeps the previous mode.
                        string[] entryItem = System.Text.RegularExpressions.Regex.Split(msglist[0], " ");
                        if (entryItem.Length > 2)
                        {
                            seq.mode = "RESTART";
                            if (entryItem[2] == "RESTART")
                            {
                                seq.mode = "RESTART";
                            }
                            if (entryItem[2] == "IGNORE")
                            {
                                seq.mode = "IGNORE";
                            }
                        }
                        bool repeatDone = false;
                        // Parsing starts after the M line on a cleared item list, so the first
                        // offset counts from now.
                        int l = 1;
                        seq.items.Clear();
                        while (l < msglist.Length)
                        {

                            string entryLine = msglist[l];
                            entryItem = System.Text.RegularExpressions.Regex.Split(entryLine, " ");
                            entryItem[0] = entryItem[0].ToUpper();
                            if (entryItem.Length >= 2)
                            {
                                if ((entryItem[0] == "F") || (entryItem[0] == "FIXED"))
                                {
                                    DateTime dt = new DateTime(DateTime.Today.Ticks);

                                    int hours = Convert.ToInt16(entryItem[1]);
                                    int minutes = Convert.ToInt16(entryItem[2]);
                                    int seconds = Convert.ToInt16(entryItem[3]);


                                    dt = dt.AddHours(hours);
                                    dt = dt.AddMinutes(minutes);
                                    dt = dt.AddSeconds(seconds);
                                    sequenceItem si = new sequenceItem();
                                    si.timeValue = dt;
                                    si.dest = entryItem[4];
                                    si.msg = entryItem[5];
                                    seq.items.Add(si);
                                }
                                if ((entryItem[0] == "O") || (entryItem[0] == "OFFSET"))
                                {
                                    DateTime dt;
                                    if (seq.items.Count == 0)
                                        dt = DateTime.Now;
                                    else
                                        dt = seq.items[seq.items.Count - 1].timeValue;

                                    int hours = Convert.ToInt16(entryItem[1]);
                                    int minutes = Convert.ToInt16(entryItem[2]);
                                    int seconds = Convert.ToInt16(entryItem[3]);


                                    dt = dt.AddHours(hours);
                                    dt = dt.AddMinutes(minutes);
                                    dt = dt.AddSeconds(seconds);
                                    sequenceItem si = new sequenceItem();
                                    si.timeValue = dt;
                                    si.dest = entryItem[4];
                                    si.msg = entryItem[5];
                                    seq.items.Add(si);
                                }
                                if (repeatDone == false)
                                {
                                    // Only the line straight after the M line can be an R or
                                    // REPEAT line; "R 3" sets repeat to 2, for three passes in
                                    // all, and an unparsable count gives -1, a single pass.
                                    if (l == 1)
                                    {
                                        if ((entryItem[0] == "R") || (entryItem[0] == "REPEAT"))
                                        {
                                            seq.repeat = 0;
                                            
                                            int num = 0;
                                            Int32.TryParse(entryItem[1], out num);
                                            seq.repeat=num-1;
                                            repeatDone = true;
                                        }
                                    }
                                }
                            }
                            l++;
                            // After the last line, while repeat is positive, parsing resumes at
                            // index 2, just past the R line, and appends another copy of the
                            // items. With "R 2" and one "O 0 0 5 OUT1 ON" line, items land at
                            // now+5 s and now+10 s. The trailing empty line from the final
                            // carriage return is skipped.
                            if (l == msglist.Length)
                            {
                                if (seq.repeat > 0)
                                {
                                    seq.repeat--;
                                    l = 2;
                                }
                            }

                        }
                    }


                }
            }
        }
    }
}

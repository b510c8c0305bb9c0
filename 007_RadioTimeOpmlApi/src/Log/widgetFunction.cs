/*
 * Turns parameter changes and timed ticks into text log lines and appends them to files on disk.
 * configure() must run after the public fields are filled in. It resolves the configured ids to
 * parameters through baseObject, then hooks logEvent to the trigger edge, to info changes and to a
 * one-second timer. logEvent fills the #1 to #4 placeholders of content with current parameter
 * values and enqueues a msg on a static queue shared by every instance. WriteMessages is a static
 * endless loop that drains that queue once a second and appends each message to a daily, a monthly
 * and a today file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Logic;
using Log_Plugin;
using System.Data.SqlClient;
using Log;
using Logic.Components.EVE;
using Logic.Components;
using LogicServer;
using Log;
using Newtonsoft.Json;
using System.Reflection;
namespace Log
{
    public class widgetFunction : IDisposable
    {
        /// <summary>
        /// Chooses which transition of the trigger parameter calls logEvent: UpDown subscribes to
        /// Change, Up to toON and Down to toOFF.
        /// </summary>
        public enum edgeType
        {
            UpDown,
            Up,
            Down
        }
        /// <summary>
        /// One pending log line. date, titolo and messaggio become the three comma-separated
        /// fields, and filename, when not null, replaces the .txt default in the file names.
        /// </summary>
        public class msg
        {
            public string titolo;
            public string messaggio;
            public DateTime date;
            public string filename;
        }
        /// <summary>
        /// Static, so all instances enqueue into the same queue. It is a ConcurrentQueue because
        /// timer ticks and parameter events can enqueue on different threads while WriteMessages
        /// dequeues.
        /// </summary>
        public static ConcurrentQueue<msg> messggiPendenti = new ConcurrentQueue<msg>();
        public Log_Plugin.Log_Base baseObject;
        /// <summary>
        /// Only read for its parameterID in the "not enabled" debug line.
        /// </summary>
        public Logic.Components.EVE.EVEParameter mainComponent; //component che invoca la chiamata... usato per ricavarsi l'id
        /// <summary>
        /// component is the id of the trigger parameter, and null or "None" means no edge trigger.
        /// title goes into every line written, and filename selects the file suffix.
        /// </summary>
        public String component, title, filename;
        /// <summary>
        /// info1 to info4 hold parameter ids as text, or "None"; their values replace #1 to #4 in
        /// content.
        /// </summary>
        public String info1;
        public String info2;
        public String info3;
        public String info4;
        public String image;
        /// <summary>
        /// content is the template, and each logEvent call puts its filled-in copy in tempContent.
        /// </summary>
        public String content;
        /// <summary>
        /// configure parses this into NumEverySeconds. Text that doesn't parse leaves it 0, which
        /// keeps the timer running but writing nothing.
        /// </summary>
        public String everyseconds;
        public String tempContent;
        public String componentEnabled;
        /// <summary>
        /// Id of a parameter whose boolean value gates logEvent.
        /// </summary>
        public String switchEnable;
        public String destinatari;
        /// <summary>
        /// A logonchangeN equal to "true", ignoring case, also makes changes of the matching info
        /// parameter write a line.
        /// </summary>
        public String logonchange1;
        public String logonchange2;
        public String logonchange3;
        public String logonchange4;

        /// <summary>
        /// Resolved by configure from info1 to info4. Each stays null when its id is empty or
        /// "None".
        /// </summary>
        public Logic.Components.EVE.EVEParameter EVEInfo1;
        public Logic.Components.EVE.EVEParameter EVEInfo2;
        public Logic.Components.EVE.EVEParameter EVEInfo3;
        public Logic.Components.EVE.EVEParameter EVEInfo4;



        /// <summary>
        /// Interval in seconds for timed logging; at 0 each tick does nothing.
        /// </summary>
        int NumEverySeconds = 0;

        public Logic.Components.EVE.EVEParameter componentEnabler;

        /// <summary>
        /// Kept when edge matches none of the recognized strings.
        /// </summary>
        public edgeType edgeInput = edgeType.UpDown;
        /// <summary>
        /// Ticks every second once configure starts it. everyTimer_Elapsed applies the interval in
        /// seconds, not the timer itself.
        /// </summary>
        private System.Timers.Timer everyTimer = new System.Timers.Timer();
        /// <summary>
        /// Seconds since midnight at the previous tick, -1 before the first tick. It is passed to
        /// reachedMultiple together with the current value.
        /// </summary>
        int lastSecs = -1;
        public string edge;
        public void Dispose()
        {
        }
        /// <summary>
        /// Call once, after baseObject and the string fields are set; each call adds the event
        /// handlers again.
        /// </summary>
        public void configure()
        {
            if(switchEnable != null && switchEnable != "None")
            {
                Logic.Components.EVE.EVEParameter t = baseObject.searchByParameterId(Convert.ToInt16(switchEnable));
                componentEnabler = t;
            }

            int.TryParse(everyseconds, out NumEverySeconds);

            // Each of the four info blocks resolves its parameter. When its logonchange flag is
            // "true", changes of that parameter also write a line.
            if (info1 != "" && info1 != "None")
            {
                EVEInfo1 = baseObject.searchByParameterId(Convert.ToInt32(info1));
                if (logonchange1 != null)
                {
                    if (logonchange1.ToLower() == "true")
                    {
                        EVEInfo1.Change += EVEInfo_Change;
                    }
                }
            }
            if(info2 != "" && info2 != "None")
            {
                EVEInfo2 = baseObject.searchByParameterId(Convert.ToInt32(info2));
                if (logonchange2 != null)
                {
                    if (logonchange2.ToLower() == "true")
                    {
                        EVEInfo2.Change += EVEInfo_Change;
                    }
                }
            }
            if (info3 != "" && info3 != "None")
            {
                EVEInfo3 = baseObject.searchByParameterId(Convert.ToInt32(info3));
                if (logonchange3 != null) {
                    if (logonchange3.ToLower() == "true")
                    {
                        EVEInfo3.Change += EVEInfo_Change;
                    }
                }
            }
            if (info4 != "" && info4 != "None")
            {
                EVEInfo4 = baseObject.searchByParameterId(Convert.ToInt32(info4));
                if (logonchange4 != null)
                {
                    if (logonchange4.ToLower() == "true")
                    {
                        EVEInfo4.Change += EVEInfo_Change;
                    }
                }
            }
            if (component != null && component != "None")
            {
                Logic.Components.EVE.EVEParameter t = baseObject.searchByParameterId(Convert.ToInt16(component));
                if(t != null)
                {
                    // edge accepts two spellings per mode; any other value keeps UpDown.
                    if (edge == "Up/Down" || edge == "Rising/Falling") edgeInput = edgeType.UpDown;
                    if (edge == "Up" || edge == "Rising") edgeInput = edgeType.Up;
                    if (edge == "Down" || edge == "Falling") edgeInput = edgeType.Down;
                    if (edgeInput == edgeType.UpDown) t.Change += logEvent;
                    if (edgeInput == edgeType.Up) t.toON  += logEvent;
                    if (edgeInput == edgeType.Down) t.toOFF += logEvent;
                }
            }
            // Any non-empty everyseconds other than "undefined" starts the timer. logEvent also
            // runs once right away, so a first line is written at configuration.
            if(everyseconds != "" && everyseconds != null && everyseconds != "undefined" )
            {
                everyTimer.Interval = 1000;
                everyTimer.Elapsed += everyTimer_Elapsed;
                everyTimer.Start();
                logEvent();
            }
        }
        /// <summary>
        /// Logs only when the numeric value really moved: a Change whose previous and current
        /// values are equal as doubles is ignored. Any exception, including a sender that isn't an
        /// EVEParameter, is swallowed.
        /// </summary>
        private void EVEInfo_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            try
            {
                Logic.Components.EVE.EVEParameter t = (Logic.Components.EVE.EVEParameter)sender;
                if(t.getPreviousValueAsDouble() == t.getValueAsDouble())
                {
                    return;
                }
                Console.WriteLine(t.lastChangeMessage.changeType.ToString());
                logEvent();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Consumer side of messggiPendenti. It never returns, so it needs its own thread. It
        /// handles messages in queue order, then sleeps one second before checking again.
        /// </summary>
        public static void WriteMessages(ConcurrentQueue<msg> messages)
        {
            string folderz = GarvoTix.PlugIn.exeFolder();
            string pathz2 = Path.Combine(folderz, "plugins", "Log", "logs");
            while (true)
            {
                while (messages.Count > 0)
                {
                    // If TryDequeue finds nothing, the loop checks the count again.
                    if (!messages.TryDequeue(out msg m)) continue;
                    if (m == null)
                    {
                        Console.WriteLine("Messaggio nullo");
                        continue;
                    }
                    try
                    {
                        // Folder and file names come from the date at writing time, while the
                        // line's timestamp is m.date from enqueue time.
                        string folder = Path.Combine(folderz, "plugins", "Log", "logs", DateTime.Today.ToString("yyyy-MM"));
                        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                        string pathz = "";
                        string pathz3 = "";
                        // E.g. with filename null the daily file is yyyy-MM-dd.txt. With filename
                        // "alarms.csv" it is yyyy-MM-dd_alarms.csv, since no extension is added.
                        if (m.filename == null)
                            pathz = Path.Combine(folder, (DateTime.Today.ToString("yyyy-MM-dd")) + ".txt");
                        else
                            pathz = Path.Combine(folder, (DateTime.Today.ToString("yyyy-MM-dd")) + "_" + m.filename);
                        // A new file is first created empty, so that on Linux chown can set its
                        // owner to uid and gid 1001 before any line is added. A chown failure only
                        // prints a message.
                        if (!File.Exists(pathz))
                        {
                            using (StreamWriter sw = File.AppendText(pathz))
                            {
                                sw.Write("");
                                if (utils.IsLinux)
                                {
                                    try
                                    {
                                        Mono.Unix.Native.Syscall.chown(pathz, 1001, 1001);
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Chmod on CSV failed");
                                    }
                                }
                            }
                        }
                        using (StreamWriter sw = File.AppendText(pathz))
                        {
                            // Line format is timestamp, title and message joined by commas with no
                            // quoting, so a comma inside title or message adds a field.
                            sw.WriteLine(m.date.ToString("yyyy-MM-dd HH:mm:ss") + "," + m.titolo + "," + m.messaggio);
                        }

                        // The monthly file sits in the same yyyy-MM folder and collects every line
                        // of the month.
                        if (m.filename == null)
                            pathz3 = Path.Combine(folder, (DateTime.Today.ToString("yyyy-MM")) + ".txt");
                        else
                            pathz3 = Path.Combine(folder, (DateTime.Today.ToString("yyyy-MM")) + "_" + m.filename);
                        if (!File.Exists(pathz3))
                        {
                            using (StreamWriter sw = File.AppendText(pathz3))
                            {
                                sw.Write("");
                                if (utils.IsLinux)
                                {
                                    try
                                    {
                                        Mono.Unix.Native.Syscall.chown(pathz3, 1001, 1001);
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Chmod on CSV failed");
                                    }
                                }
                            }
                        }

                        using (StreamWriter sw = File.AppendText(pathz3))
                        {
                            sw.WriteLine(m.date.ToString("yyyy-MM-dd HH:mm:ss") + "," + m.titolo + "," + m.messaggio);
                        }
                        
                        // The today file lives directly in logs, not in the month folder.
                        string pathzToday;
                        if (m.filename == null)
                            pathzToday = Path.Combine(pathz2, "today.txt");
                        else
                            pathzToday = Path.Combine(pathz2, "today_" + m.filename);

                        if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                        if (!File.Exists(pathzToday))
                        {
                            using (StreamWriter sw = File.AppendText(pathzToday))
                            {
                                sw.Write("");
                                if (utils.IsLinux)
                                {
                                    try
                                    {
                                        Mono.Unix.Native.Syscall.chown(pathzToday, 1001, 1001);
                                    }
                                    catch
                                    {
                                        Console.WriteLine("Chmod on CSV failed");
                                    }
                                }
                            }
                        }

                        // The today file is emptied before the first message written on a new day,
                        // so it only holds lines written today.
                        DateTime x = DateTime.Now;
                        if (File.GetLastWriteTime(pathzToday).Date != x.Date)
                        {
                            File.WriteAllText(pathzToday, "");
                        }

                        using (StreamWriter sw = File.AppendText(pathzToday))
                        {
                            sw.WriteLine(m.date.ToString("yyyy-MM-dd HH:mm:ss") + "," + m.titolo + "," + m.messaggio);
                        }
                        
                    }
                    catch (Exception e)
                    {
                        // A failure drops only this message. It isn't re-queued, and the loop goes
                        // on with the next one.
                        Console.WriteLine(e.Message);
                    }
                }
                Thread.Sleep(1000);
            }
            
        }
        /// <summary>
        /// Default arguments let it be called without event data. Errors are printed and swallowed,
        /// so later ticks still run.
        /// </summary>
        void everyTimer_Elapsed(object sender = null, System.Timers.ElapsedEventArgs e = null)
        {
            try
            {
                if (NumEverySeconds != 0)
                {
                    // Seconds since UTC midnight, so intervals are aligned to the clock; e.g. with
                    // 60 a line is written at each full minute, not 60 s after start. A tick that
                    // skips a second still writes the line of its slot.
                    int secs = (int)DateTime.UtcNow.TimeOfDay.TotalSeconds;
                    if (GarvoTix.libs.Utils.TimingEvents.reachedMultiple(secs, lastSecs, NumEverySeconds))
                    {
                        logEvent();
                    }
                    // Stored after each tick so that reachedMultiple can compare the previous and
                    // current second.
                    lastSecs = secs;
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("problem:" + err.Message);
            }
        }
        /// <summary>
        /// Builds one line from content and enqueues it. Edge events, info changes and timer ticks
        /// all call it; sender and ca are not read.
        /// </summary>
        public void logEvent(Object sender = null, GarvoTix.ComponentChangeEventArgs ca = null)
        {
            try
            {
                // When a switchEnable parameter is set and currently false, no line is enqueued,
                // only a debug message is written.
                if (componentEnabler != null)
                {
                    if (!componentEnabler.getValueAsBoolean())
                    {
                        baseObject.EVEdebug("Log not enabled for: " + mainComponent.parameterID);
                        return;
                    }
                }
                try
                {
                    tempContent = content;
                    if (info1 != null && info1 != "None")
                    {
                        tempContent = content;
                        // For an enumerator, the custom parameter "values" is a JSON array indexed
                        // by the current integer value. E.g. value 1 with
                        // [{"description":"Off","value":"0"},{"description":"On","value":"1"}]
                        // turns #1 into "On (1)". The plain replace after it then finds no #1
                        // left.
                        if(EVEInfo1.EVEComponentType == EVEComponentTypes.EVEEnumerator)
                        {
                            string values = EVEInfo1.getCustomParameter("values");
                            var deserialized = JsonConvert.DeserializeObject<dynamic>(values);
                            int valor = EVEInfo1.getValueAsInt();
                            dynamic oo = deserialized[valor];
                            string desc = oo.description;
                            string val = oo.value;
                            tempContent = tempContent.Replace("#1", desc + " (" + val + ")");
                        }
                        string one = EVEInfo1.getValueAsString();
                        tempContent = tempContent.Replace("#1", one);
                    }
                }
                catch
                {
                    // If resolving or formatting fails, for instance with an index outside the
                    // values array, #1 is replaced with nothing.
                    tempContent = tempContent.Replace("#1", "");
                }
                try
                {
                    // Placeholders are replaced in order #1 to #4 on the accumulated text. When
                    // EVEInfo2 is null this block is skipped and #2 stays in the line.
                    if (EVEInfo2 != null && info2 != "None")
                    {
                        if (EVEInfo2.EVEComponentType == EVEComponentTypes.EVEEnumerator)
                        {
                            string values = EVEInfo2.getCustomParameter("values");
                            var deserialized = JsonConvert.DeserializeObject<dynamic>(values);
                            int valor = EVEInfo2.getValueAsInt();
                            dynamic oo = deserialized[valor];
                            string desc = oo.description;
                            string val = oo.value;
                            tempContent = tempContent.Replace("#2", desc + " (" + val + ")");
                        }
                        string two = EVEInfo2.getValueAsString();
                        tempContent = tempContent.Replace("#2", two);
                    }
                }
                catch
                {
                    tempContent = tempContent.Replace("#2", "");
                }
                try
                {
                    if (EVEInfo3 != null && info3 != "None")
                    {
                        if (EVEInfo3.EVEComponentType == EVEComponentTypes.EVEEnumerator)
                        {
                            string values = EVEInfo3.getCustomParameter("values");
                            var deserialized = JsonConvert.DeserializeObject<dynamic>(values);
                            int valor = EVEInfo3.getValueAsInt();
                            dynamic oo = deserialized[valor];
                            string desc = oo.description;
                            string val = oo.value;
                            tempContent = tempContent.Replace("#3", desc + " (" + val + ")");
                        }
                        string three = EVEInfo3.getValueAsString();
                        tempContent = tempContent.Replace("#3", three);
                    }
                }
                catch
                {
                    tempContent = tempContent.Replace("#3", "");
                }
                try
                {
                    if(EVEInfo4 != null && info4 != "None")
                    {
                        if (EVEInfo4.EVEComponentType == EVEComponentTypes.EVEEnumerator)
                        {
                            string values = EVEInfo4.getCustomParameter("values");
                            var deserialized = JsonConvert.DeserializeObject<dynamic>(values);
                            int valor = EVEInfo4.getValueAsInt();
                            dynamic oo = deserialized[valor];
                            string desc = oo.description;
                            string val = oo.value;
                            tempContent = tempContent.Replace("#4", desc + " (" + val + ")");
                        }
                        string four = EVEInfo4.getValueAsString();
                        tempContent = tempContent.Replace("#4", four);
                    }
                }
                catch
                {
                    tempContent = tempContent.Replace("#4", "");
                }
                // Here tempContent is null only when content is null, and then no line is
                // enqueued; any Replace on null content throws and the outer catch drops the line.
                if (tempContent != null)
                {
                    widgetFunction.msg m = new widgetFunction.msg();
                    m.messaggio = tempContent;
                    m.titolo = title;
                    // The timestamp is taken at enqueue time, so the written line shows when the
                    // event happened, not when WriteMessages wrote it.
                    m.date = DateTime.Now;
                    m.filename = filename;
                    messggiPendenti.Enqueue(m);
                    baseObject.EVEdebug(m.titolo + ": " + m.messaggio);
                }
            }
            catch (Exception err)
            {
            }
        }
    }
    
}

/*
 * Turns parameter values into timestamped text lines and appends them to log files. configure
 * resolves the configured ids through baseObject and hooks value changes, switch edges and a
 * one-second timer. Each of these calls ShellMessagesEvent, which fills the #1 to #4 placeholders
 * of content and puts the result on the static messggiPendenti queue that every instance shares.
 * WriteMessages drains that queue in an endless loop, writing each message to a day file inside a
 * month folder and to a today file. configure must run before events arrive, since it sets the
 * references the handlers read.
 */
using System;
using System.IO;
using ShellMessages_Plugin;
using Logic.Components;
using ShellMessages;
using Logic.Components.EVE;
using System.Collections.Concurrent;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft;

namespace ShellMessages

{
	/// <summary>
	/// One configured message producer. Its public string fields hold raw configuration text, and
	/// configure turns them into parameter references and subscriptions.
	/// </summary>
	public class widgetFunction : IDisposable
	{
		public ShellMessages_Plugin.ShellMessages_Base baseObject;
		public EVEParameter mainComponent;
		public string component;

		public string title;
		public string filename;
		public string info1;
		public string info2;
		public string info3;
		public string info4;
		public string image;
		public string content;
		public string everyseconds;
		public string tempContent;
        public string componentEnabled;
        public string switchEnable;
        public string destinatari;

        public string ShellMessagesonchange1;
        public string ShellMessagesonchange2;
        public string ShellMessagesonchange3;
        public string ShellMessagesonchange4;
        public EVEParameter EVEInfo1;
		public EVEParameter EVEInfo2;
		public EVEParameter EVEInfo3;
		public EVEParameter EVEInfo4;

		/// <summary>
		/// Period in seconds parsed from everyseconds. It stays 0 when parsing fails, and then
		/// timer ticks do nothing.
		/// </summary>
		private int NumEverySeconds;

        public EVEParameter componentEnabler; // this the builtin parameter that enable/disable the custom component

        public enum edgeType { UpDown = 0, Up = 1, Down = 2 };
        /// <summary>
        /// Which switch transition triggers a message. It stays UpDown unless configure recognises
        /// the edge text.
        /// </summary>
        public edgeType edgeInput = edgeType.UpDown;
        public string edge;
        /// <summary>
        /// Shared by all instances: every ShellMessagesEvent enqueues here and WriteMessages
        /// dequeues. ConcurrentQueue lets event callbacks and the writer loop use it at the same
        /// time without a lock.
        /// </summary>
        public static ConcurrentQueue<msg> messggiPendenti = new ConcurrentQueue<msg>();
        /// <summary>
        /// One pending log line. A null filename selects the default yyyy-MM-dd.txt and today.txt
        /// files.
        /// </summary>
        public class msg
        {
            public string titolo;
            public string messaggio;
            public DateTime date;
            public string filename;
        };

		public void Dispose()
		{
			// dispose when EVE service is close
		}

		public void configure()
		{

            if (switchEnable != null && switchEnable != "None")
            {
                // Switch ids go through Convert.ToInt16, so an id outside -32768..32767 makes
                // configure throw. Without an enabler, componentEnabler stays null and the
                // component always runs.
                EVEParameter temp = baseObject.searchByParameterId(Convert.ToInt16(switchEnable));
                componentEnabler = temp;
            }


            // On failure TryParse writes 0 into NumEverySeconds.
            int.TryParse(everyseconds, out NumEverySeconds);

            // Each info slot is resolved even without a change subscription, because
            // ShellMessagesEvent reads its value for the #N placeholder. The onchange flag accepts
            // true in any casing.
            if (info1 != "" && info1 != "None")
			{
				EVEInfo1 = baseObject.searchByParameterId(Convert.ToInt32(info1));
				if (ShellMessagesonchange1 != null)
					if (ShellMessagesonchange1.ToLower() == "true")
					{
						EVEInfo1.Change += EVEInfo_Change;
					}

			}

			if (info2 != "" && info2 != "None")

			{
				EVEInfo2 = baseObject.searchByParameterId(Convert.ToInt32(info2));
				if (ShellMessagesonchange2 != null)
					if (ShellMessagesonchange2.ToLower() == "true")
					{
						EVEInfo2.Change += EVEInfo_Change;
					}

			}

			if (info3 != "" && info3 != "None")

			{
				EVEInfo3 = baseObject.searchByParameterId(Convert.ToInt32(info3));
				if (ShellMessagesonchange3 != null)
					if (ShellMessagesonchange3.ToLower() == "true")
					{
						EVEInfo3.Change += EVEInfo_Change;
					}

			}

			if (info4 != "" && info4 != "None")

			{
				EVEInfo4 = baseObject.searchByParameterId(Convert.ToInt32(info4));
				if (ShellMessagesonchange4 != null)
					if (ShellMessagesonchange4.ToLower() == "true")
					{
						EVEInfo4.Change += EVEInfo_Change;
					}

			}

            if (component != null && component != "None")
            {
                // The hard cast throws if the id names a parameter that is not an EVESwitch. A
                // missing id gives null and skips the subscription.
                EVESwitch target = (EVESwitch)baseObject.searchByParameterId(Convert.ToInt16(component)); // switch to be monitored for change

                if (target != null)
                {
                    // Edge text that matches none of these keeps the UpDown default, so an empty
                    // edge subscribes to Change.
                    if (edge == "Up/Down" || edge == "Rising/Falling") edgeInput = edgeType.UpDown;
                    if (edge == "Up" || edge == "Rising") edgeInput = edgeType.Up;
                    if (edge == "Down" || edge == "Falling") edgeInput = edgeType.Down;


                        if (edgeInput == edgeType.UpDown) target.Change += ShellMessagesEvent; // run the function if the switch change its value
                        if (edgeInput == edgeType.Up) target.toON += ShellMessagesEvent; // run the function if the switch change to on
                        if (edgeInput == edgeType.Down) target.toOFF += ShellMessagesEvent; // run the function if the switch change to off

                }
            }

            // The timer starts whenever everyseconds has text, even if it did not parse. It ticks
            // every second, and everyTimer_Elapsed decides which tick fires. One message is also
            // produced right away, at configure time.
            if (everyseconds != "" && everyseconds != null && everyseconds != "undefined")
			{
				everyTimer.Interval = 1 * 1000; // 1 second
				everyTimer.Elapsed += everyTimer_Elapsed;
				everyTimer.Start();

				ShellMessagesEvent(null, null);
			}



		}

		private void EVEInfo_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
		{
			try
			{
				EVEParameter par = (EVEParameter)sender;

				// A change event that leaves the numeric value the same, for example 5 to 5,
				// produces no message. Any exception, such as a failed cast of sender, is
				// swallowed.
				if (par.getPreviousValueAsDouble() == par.getValueAsDouble())
				{
					return;
				}
				Console.WriteLine(par.lastChangeMessage.changeType.ToString());
				ShellMessagesEvent();
			}
			catch { }
		}

        

        public static void WriteMessages(ConcurrentQueue<msg> messages)

        {

            // Files live under plugins/ShellMessages/ShellMessagess beside the entry assembly.
            string baseloc = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            string logContentPath = Path.Combine(baseloc, "plugins", "ShellMessages", "ShellMessagess");

            // Never returns: it drains the queue, sleeps a second and repeats, so it holds the
            // calling thread for good.
            while (true)
            {
                while (messages.Count > 0)
                {
                    msg item;

                    // If TryDequeue finds nothing, the loop goes back to the Count check.
                    if (!messages.TryDequeue(out item))
                    {
                        continue;

                    }


                    if (item == null)
                    {
                        Console.WriteLine("Messaggio nullo");
                        continue;
                    }

                    try
                    {


                        // The month folder and day file names come from the date at write time,
                        // not from item.date. A message queued just before midnight and written
                        // after it lands in the next day's file.
                        string folderName = Path.Combine(baseloc, "plugins", "ShellMessages", "ShellMessagess", DateTime.Today.ToString("yyyy-MM"));

                        if (!Directory.Exists(folderName))
                            Directory.CreateDirectory(folderName);



                        string path = "";
                        // With filename X the day file is yyyy-MM-dd_X. X is used as given, so it
                        // must carry its own extension.
                        if (item.filename == null)
                            path = Path.Combine(folderName, DateTime.Today.ToString("yyyy-MM-dd") + ".txt");


                        else



                            path = Path.Combine(folderName, DateTime.Today.ToString("yyyy-MM-dd") + "_" + item.filename);


                        // A new file is created empty first, so that on Linux its ownership is
                        // changed before any content is written. A failed chown only logs and
                        // writing goes on.
                        if (!File.Exists(path))
                        {
                            using (StreamWriter sw = File.AppendText(path))
                            {
                                sw.Write("");
                                if (LogicServer.utils.IsLinux)
                                {
                                    try
                                    {
                                        Mono.Unix.Native.Syscall.chown(path, 1001, 1001);
                                    }

                                    catch { Console.WriteLine("Chmod on CSV failed"); }


                                }

                            }

                        }

                        using (StreamWriter sw = File.AppendText(path))
                        {
                            // Each line is the message timestamp as yyyy-MM-dd HH:mm:ss, then the
                            // title, then the message, joined by commas.
                            sw.WriteLine(item.date.ToString("yyyy-MM-dd HH:mm:ss") + "," + item.titolo + "," + item.messaggio);
                        }



                        string today = "";

                        // The today file sits directly in logContentPath, outside the month
                        // folders, with one file per filename value.
                        if (item.filename == null)
                            today = Path.Combine(logContentPath, "today.txt");



                        else
                            today = Path.Combine(logContentPath, "today_" + item.filename);

                        if (!Directory.Exists(folderName))
                            Directory.CreateDirectory(folderName);

                        if (!System.IO.File.Exists(today))
                        {
                            using (StreamWriter sw = File.AppendText(today))
                            {
                                sw.Write("");
                                if (LogicServer.utils.IsLinux)
                                {
                                    try
                                    {
                                        Mono.Unix.Native.Syscall.chown(today, 1001, 1001);
                                    }

                                    catch { Console.WriteLine("Chmod on CSV failed"); }


                                }

                            }

                        }



                        DateTime now = DateTime.Now;

                        // The today file is emptied before the first message written on a new day,
                        // so it only holds lines written today.
                        if (File.GetLastWriteTime(today).Date != now.Date)
                        {
                            File.WriteAllText(today, "");
                        }

                        using (StreamWriter sw = File.AppendText(today))
                        {
                            sw.WriteLine(item.date.ToString("yyyy-MM-dd HH:mm:ss") + "," + item.titolo + "," + item.messaggio);
                        }


                    }

                    catch (Exception ex)
                    {
                        // A failed write drops that message, and the loop continues with the next
                        // one.
                        Console.WriteLine(ex.Message);
                    }
                }

                Thread.Sleep(1000);
            }
        }


        /// <summary>
        /// One per instance. configure sets a one-second interval and attaches everyTimer_Elapsed.
        /// </summary>
        private System.Timers.Timer everyTimer = new System.Timers.Timer();
        /// <summary>
        /// UTC second of day seen on the previous tick, or -1 before the first tick.
        /// </summary>
        int lastSec = -1;
		/// <summary>
		/// Fires when the UTC second of the day reaches or passes a multiple of NumEverySeconds.
		/// With 60 it fires on every whole minute. With 7 the count restarts at UTC midnight,
		/// because 86400 is not a multiple of 7. A slow tick that skips a second still fires once
		/// for its slot.
		/// </summary>
		private void everyTimer_Elapsed(object sender = null, System.Timers.ElapsedEventArgs e = null)

		{

			try
			{

                // Zero means everyseconds was missing, invalid or 0, so ticks are ignored.
                if (NumEverySeconds != 0)
                {
                    int sec = (int)DateTime.UtcNow.TimeOfDay.TotalSeconds;

                    if (GarvoTix.libs.Utils.TimingEvents.reachedMultiple(sec, lastSec, NumEverySeconds))
                    {
                        ShellMessagesEvent();
                    }
                    // Stored on every tick, so the next tick can tell whether a multiple was
                    // passed between the two seconds.
                    lastSec = sec;


                }
            }
			catch (Exception ex)
			{
				Console.WriteLine("problem:" + ex.Message);
			}


		}

		public void ShellMessagesEvent(object sender = null, GarvoTix.ComponentChangeEventArgs ca = null)

		{
			try { 
            // An enabler switch that reads false stops the message and only writes a debug note.
            if (componentEnabler != null)
            {
               

                if (componentEnabler.getValueAsBoolean() == false)
                {
                    baseObject.EVEdebug("ShellMessages not enabled for: " + mainComponent.parameterID, null);
                    return;
                }

            }

            try {
            // Each run starts from the unfilled template in content, so values substituted on an
            // earlier run do not persist.
            tempContent = content;
			if (info1 != null && info1 != "None")
			{

					tempContent = content;
					// For a SELECT parameter, the values custom parameter is a JSON array indexed
					// by the integer value. Value 2 picks entry 2, and #1 becomes that entry's
					// description followed by its value in parentheses.
					if (EVEInfo1.EVEComponentType == Logic.Components.EVE.EVEComponentTypes.SELECT)
					{
						string values = EVEInfo1.getCustomParameter("values");
						dynamic json = JsonConvert.DeserializeObject(values);
						int valinput = EVEInfo1.getValueAsInt();
						string description = json[valinput].description;
						string value = json[valinput].value;
						tempContent = tempContent.Replace("#1", description + " (" + value + ")");
					}
					{
						// This block is not an else and always runs. After a SELECT replacement no
						// #1 remains, so it then changes nothing.
						string value = EVEInfo1.getValueAsString();
						tempContent = tempContent.Replace("#1", value);
					}
				}
			
			}
			catch {
				// Any failure, such as an unresolved parameter or an index outside the array,
				// blanks the placeholder. If content is null, this Replace throws too, the outer
				// catch swallows it and nothing is enqueued.
				tempContent = tempContent.Replace("#1", "");
			}

			try
            {
                // Slots 2 to 4 follow the same steps as slot 1, but they test the resolved
                // parameter rather than only the id text.
                if (EVEInfo2 != null && info2 != "None")
                {
					

						if (EVEInfo2.EVEComponentType == Logic.Components.EVE.EVEComponentTypes.SELECT)
						{
							string values = EVEInfo2.getCustomParameter("values");
							dynamic json = JsonConvert.DeserializeObject(values);
							int valinput = EVEInfo2.getValueAsInt();
							string description = json[valinput].description;
							string value = json[valinput].value;
							tempContent = tempContent.Replace("#2", description + " (" + value + ")");
						}
						{
							string value = EVEInfo2.getValueAsString();
							tempContent = tempContent.Replace("#2", value);
						}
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
					

						if (EVEInfo3.EVEComponentType == Logic.Components.EVE.EVEComponentTypes.SELECT)
						{
							string values = EVEInfo3.getCustomParameter("values");
							dynamic json = JsonConvert.DeserializeObject(values);
							int valinput = EVEInfo3.getValueAsInt();
							string description = json[valinput].description;
							string value = json[valinput].value;
							tempContent = tempContent.Replace("#3", description + " (" + value + ")");
						}
						{
							string value = EVEInfo3.getValueAsString();
							tempContent = tempContent.Replace("#3", value);
						}
					}
				
			}
			catch
			{
				tempContent = tempContent.Replace("#3", "");
			}

			try
			{
				if (EVEInfo4 != null && info4 != "None")
				{
					

						if (EVEInfo4.EVEComponentType == Logic.Components.EVE.EVEComponentTypes.SELECT)
						{
							string values = EVEInfo4.getCustomParameter("values");
							dynamic json = JsonConvert.DeserializeObject(values);
							int valinput = EVEInfo4.getValueAsInt();
							string description = json[valinput].description;
							string value = json[valinput].value;
							tempContent = tempContent.Replace("#4", description + " (" + value + ")");
						}
						{
							string value = EVEInfo4.getValueAsString();
							tempContent = tempContent.Replace("#4", value);
						}
					}
				
			}

			catch
			{
				tempContent = tempContent.Replace("#4", "");
			}

				if (tempContent != null)
				{
					// The message takes the local time at this moment and the title and filename
					// as they are now.
					msg messaggio = new msg();
					messaggio.messaggio = tempContent;
					messaggio.titolo = title;
					messaggio.date = DateTime.Now;
					messaggio.filename = filename;

					// Nothing is written to disk here: WriteMessages does that later, and the text
					// is only passed to baseObject.EVEdebug.
					messggiPendenti.Enqueue(messaggio);
					baseObject.EVEdebug(messaggio.titolo + ": " + messaggio.messaggio);
				}

			}

			catch (Exception)
			{

			}
		

		}
	}
}

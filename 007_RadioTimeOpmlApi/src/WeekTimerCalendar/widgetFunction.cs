/*
 * Picks which week timer is active each day and checks again just after every midnight. Either a
 * week selector picks one of the linked week parameters by index, or the main component's JSON
 * calendar maps single dates to week timer IDs. refreshCalendar rebuilds that date map and calls
 * Midnight, which switches widgets owned by WeekTimer_Base and then arms a timer for the next day.
 * configure must run first to hook the change events and start the first refresh.
 */
using Logic.Components.EVE;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Timers;
using Newtonsoft.Json.Linq;
using GarvoTix;
using WeekTimerCalendar_Plugin;
using WeekTimer_Plugin;
using System.ComponentModel.Composition;

namespace WeekTimerCalendar
{
    public class widgetFunction : Logic.Components.WidgetBase, IDisposable
    {
        public WeekTimerCalendar_Base baseObject;
        public bool defaultTimer = false;
        public EVEParameter weekSelector;
        public List<EVEParameter> linkedWeeks = new List<EVEParameter>();
        /// <summary>
        /// Maps a calendar day, with its time part at zero, to the week timer parameterID active on
        /// that day; cleared and rebuilt on every refresh.
        /// </summary>
        private Dictionary<DateTime, int> datelist = new Dictionary<DateTime, int>();

        /// <summary>
        /// startMidnightTimer replaces this with a new instance on each reschedule, so Dispose acts
        /// on the current one.
        /// </summary>
        private Timer timer = new Timer();

        public void Dispose()
        {
            timer.Dispose();
        }

        public void configure()
        {
            mainComponent.Change += mainComponent_Change;
            if (weekSelector != null)
            {
                weekSelector.Change += WeekSelector_Change;
            }
            // The week timers are built on WeekTimer_Base's own start thread: the first refresh
            // runs once they are there.
            var weekTimerBase = (WeekTimer_Base)PlugIn.globalComponentList.searchOriginalUID("WeekTimer_Base");
            weekTimerBase.InitComplete += (s, e) => { try { refreshCalendar(); } catch (Exception x) { Console.WriteLine(x.Message); } };
            // Covers an init that finished before the handler above was attached, so the first
            // refresh is not missed.
            if (weekTimerBase.initCompleted) refreshCalendar();
        }

        private void WeekSelector_Change(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            EVEParameter component = (EVEParameter)sender;
            refreshCalendar();
        }

        private void mainComponent_Change(object sender, ComponentChangeEventArgs ca)
        {
            // With linked weeks the calendar JSON is never read, so changes to it are ignored.
            if (linkedWeeks == null || linkedWeeks.Count == 0)
            {
                refreshCalendar();
            }
        }

        private void refreshCalendar()
        {
            datelist.Clear();
            // Linked-weeks mode skips the JSON and only applies the selector again.
            if (linkedWeeks != null && linkedWeeks.Count != 0)
            {
                Midnight();
            }
            else
            {
                string calendarString = "";
                try
                {
                    // A failing read leaves the string empty, so nothing is parsed, Midnight is
                    // not called and no timer is armed.
                    calendarString = mainComponent.getValueAsString();
                }
                catch { }
                if (calendarString != "")
                {
                    // Expects a timers array whose entries have a tid and a days list in yyyyMMdd
                    // form; a tid of "3" with two days adds two entries mapped to 3, and a date
                    // listed twice makes Add throw.
                    dynamic calendar = JObject.Parse(calendarString);
                    foreach (var t in calendar.timers)
                    {
                        var tid = (string)t.tid;
                        foreach (var d in t.days)
                        {
                            var date = (string)d;
                            DateTime dt = DateTime.ParseExact(date, "yyyyMMdd", CultureInfo.InvariantCulture);
                            datelist.Add(dt, Convert.ToInt16(tid));
                        }
                    }
                    Midnight();
                }
            }
        }

        private void startMidnightTimer()
        {
            Console.WriteLine(DateTime.Today.AddDays(1));
            TimeSpan tsMidnight = DateTime.Today.AddDays(1) - DateTime.Now;
            // At 23:00 the span is one hour, 3,600,000 ms, plus 10,000 gives a firing at 00:00:10,
            // safely past the date change.
            double totalMSec = (double)tsMidnight.TotalMilliseconds + 10000;
            timer = new System.Timers.Timer(totalMSec);
            // Removing first keeps Midnight from being subscribed twice on the same timer.
            timer.Elapsed -= Midnight;
            timer.Elapsed += Midnight;
            timer.Start();
        }

        private void Midnight(Object sender = null, ElapsedEventArgs e = null)
        {
            //Check if any day in the calendar is now active and set active accordingly.
            try
            {
                // Stops the timer so it does not fire again before the reschedule at the end.
                timer.Stop();
                baseObject.EVEdebug("Update active timers");
                if (weekSelector != null)
                {
                    var setWeek = weekSelector.getValueAsInt();
                    // The selector value is a zero-based index: 2 picks the third linked week; an
                    // out-of-range value throws into the catch and skips the reschedule.
                    var linkedTimer = linkedWeeks[setWeek];
                    foreach (var l in linkedWeeks)
                    {
                        var weekTimer = (WeekTimer_Plugin.WeekTimer.widgetFunction)l.objectContainer["weektimer_" + l.parameterID];
                        weekTimer.deactivate();
                    }
                    var plugInBase = (WeekTimer_Base)PlugIn.globalComponentList.searchOriginalUID("WeekTimer_Base");
                    foreach (var w in plugInBase.widgets)
                    {
                        if (w.mainComponent.parameterID == linkedTimer.parameterID)
                        {
                            baseObject.EVEdebug("Week "+ w.mainComponent.parameterName+" activated");
                            w.activate();
                        }
                    }
                }
                // The date entry is applied after the week choice and only activates; nothing is
                // deactivated here.
                if (datelist.ContainsKey(DateTime.Now.Date))
                {
                    var wid = datelist[DateTime.Now.Date];
                    var computers = PlugIn.globalComponentList.findComponentsForSpecificPlugin("weektimer");
                    foreach (var c in computers)
                    {
                        var weekTimer = (EVEParameter)c;
                        if (weekTimer.parameterID == wid)
                        {
                            var plugInBase2 = (WeekTimer_Base)PlugIn.globalComponentList.searchOriginalUID("WeekTimer_Base");
                            foreach (var w in plugInBase2.widgets)
                            {
                                if (w.mainComponent.parameterID == weekTimer.parameterID)
                                {
                                    w.activate();
                                }
                            }
                        }
                    }
                }
                // Reached only when no earlier step threw.
                startMidnightTimer();
            }
            catch (Exception e2)
            {

            }
        }
    }
}

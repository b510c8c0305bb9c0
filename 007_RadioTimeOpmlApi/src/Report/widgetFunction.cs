/*
 * Builds a scheduled Excel report and passes it on for emailing. configure turns the JSON list of
 * report parameters and the interval text into componentsToReport and intervalType, then starts a
 * one-second timer. On each tick, IntervalTimer_Elapsed checks whether a daily, weekly, monthly or
 * yearly period is closing. If one is, it loads the matching template, replaces placeholder cells
 * with the date, parameter titles and counter values read from Recorder plugin widgets, writes
 * report.xlsx and calls the EmailSend widget chosen by destination. configure needs baseObject,
 * componentsToReportString and interval set first; the handler then uses template, destination and
 * the list configure built.
 */
using System;
using System.Collections.Generic;

using System.IO;


using Mono.Data.Sqlite;
using Logic.Components.EVE;

using SmartXLS;

namespace Report
{
    public class widgetFunction
    {
        public EVEInfo mainComponent;

        public Report_Plugin.Report_Base baseObject;
        /// <summary>
        /// Matched in configure against Daily, Weekly, Montly or Monthly, and Yearly; any other
        /// value leaves intervalType at its default, daily.
        /// </summary>
        public string interval;
        /// <summary>
        /// Base name of the template workbook, to which the handler appends _daily.xlsx,
        /// _weekly.xlsx, _monthly.xlsx or _yearly.xlsx. If it is null or empty, no template is
        /// loaded and no placeholders are filled, so an empty workbook is written and mailed.
        /// </summary>
        public string template;
        public string datatype;
        /// <summary>
        /// JSON array whose rows carry a UId field; configure resolves each row to a parameter. An
        /// empty string skips parsing.
        /// </summary>
        public string componentsToReportString;
        /// <summary>
        /// Its uid selects the EmailSend widget that sends mail once the report is written.
        /// </summary>
        public EVEParameter destination;

        /// <summary>
        /// Resolved report parameters in JSON order; template placeholders such as L1 and L2 index
        /// into it, counting from one.
        /// </summary>
        List<EVEParameter> componentsToReport = new List<EVEParameter>();

        enum eInterval {     
            daily,
            weekly,
            monthly,
            yearly
        };

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not on the thread that
        /// called configure.
        /// </summary>
        System.Timers.Timer intervalTimer = new System.Timers.Timer();
        
        eInterval intervalType;

        /// <summary>
        /// Date on which a report was last started; it stops the ten-second window before midnight
        /// from producing more than one report.
        /// </summary>
        DateTime lastReportDate = DateTime.MinValue;

        /// <summary>
        /// Each call appends to componentsToReport and adds another Elapsed handler to the same
        /// timer.
        /// </summary>
        public void configure()
        {
            if(componentsToReportString != "")
            {
                if (componentsToReport != null)
                {
                    dynamic jsonRows = Newtonsoft.Json.JsonConvert.DeserializeObject(componentsToReportString);
                    if (jsonRows != null)
                    {
                        foreach (dynamic jsonRow in jsonRows)
                        {
                            string parameterId = jsonRow["UId"];

                            // The UId text is parsed as an int and looked up through baseObject. A
                            // row whose parameter is not found is only reported on the console and
                            // left out, which shifts the L positions of every later row.
                            EVEParameter tempParameter = baseObject.searchByParameterId(Convert.ToInt32(parameterId));
                            if (tempParameter != null)
                            {
                                componentsToReport.Add(tempParameter);
                             
                            } else {
                                Console.ForegroundColor = ConsoleColor.Red;
                                Console.WriteLine("Un parametro del report non è stato trovato: " + mainComponent.parameterID);
                                Console.ResetColor();
                            }
                            
                            
                        }
                    }
                }
            }

            if (interval == "Daily") intervalType = eInterval.daily;
            if (interval == "Weekly") intervalType = eInterval.weekly;
            // Both spellings map to monthly.
            if (interval == "Montly" || interval == "Monthly") intervalType = eInterval.monthly;
            if (interval == "Yearly") intervalType = eInterval.yearly;

            // One-second ticks mean several ticks fall inside the ten-second window that the
            // handler checks.
            intervalTimer.Interval = 1000;
            intervalTimer.Elapsed += IntervalTimer_Elapsed;
            intervalTimer.Start();
        }

        private void IntervalTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            DateTime dt = DateTime.Now;

            // The timer ticks once a second, and a report is built once per day, on the first tick
            // from 23:59:50 onwards. That is in the last seconds before midnight, so the day being
            // closed is still the current date.
            if (dt.Hour == 23 && dt.Minute == 59 && dt.Second >= 50 && lastReportDate != dt.Date)
            {
                if (intervalType == eInterval.weekly)
                {
                    // Weekly reports run only on Sunday, the last day of a Monday-to-Sunday week.
                    if (dt.DayOfWeek != DayOfWeek.Sunday) return;
                }
                if (intervalType == eInterval.monthly)
                {
                    // Tomorrow being the 1st means today is the last day of the month; for
                    // example, 31 January plus one day is 1 February.
                    if (dt.AddDays(1).Day != 1) return;
                }
                if (intervalType == eInterval.yearly)
                {
                    // Tomorrow being day 1 of the year means today is 31 December.
                    if (dt.AddDays(1).DayOfYear != 1) return;
                }
                // Set before the report is built, so later ticks in the same window return early
                // even while this one is still running. Days rejected above are not recorded and
                // are checked again on each tick.
                lastReportDate = dt.Date;
            } else return;


            //CREO IL REPORT
            baseObject.EVEdebug("Started", null);
            try
            {
                // Found by its original UID; its widgets supply the recorded counter data for the
                // placeholders.
                Recorder_Plugin.Recorder_Base recorder_base = (Recorder_Plugin.Recorder_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("Recorder_base");
                

                WorkBook book = new WorkBook();

                int riga = 6;
                int colonna = 1;

                if (template != null && template != "")
                {
                    try
                    {
                        // Only the file for the configured interval is loaded. If loading fails,
                        // the exception is logged and the scan still runs over whatever the
                        // workbook holds.
                        if (intervalType == eInterval.daily) book.readXLSX(System.IO.Path.Combine(baseObject.templateFileFolder, template+ "_daily.xlsx"));
                        if (intervalType == eInterval.weekly) book.readXLSX(System.IO.Path.Combine(baseObject.templateFileFolder, template + "_weekly.xlsx"));
                        if (intervalType == eInterval.monthly) book.readXLSX(System.IO.Path.Combine(baseObject.templateFileFolder, template + "_monthly.xlsx"));
                        if (intervalType == eInterval.yearly) book.readXLSX(System.IO.Path.Combine(baseObject.templateFileFolder, template + "_yearly.xlsx"));
                    }
                    catch (Exception ex)
                    {
                        baseObject.EVEdebug("Eccezione " + ex, null);
                    }

               

                    // Scans indexes 0 to 999 in both directions for placeholder cells;
                    // placeholders outside that block are left as they are.
                    for (int i = 0; i < 1000; i++)
                    {
                        for (int j = 0; j < 1000; j++)
                        {
                            // Try per cell: a malformed placeholder, an L index out of range, or a
                            // missing parameter or widget skips only that cell.
                            try
                            {
                                string testo = book.getText(i,j);
                                if (testo.Length > 0)
                                {
                                    if (testo.Substring(0, 1) == "%")
                                    {
                                        // %date% uses DateTime.Now at scan time, not the tick time
                                        // dt that the data reads use.
                                        if (testo == "%date%")
                                        {
                                            book.setText(i, j, DateTime.Now.ToShortDateString());
                                        }
                                        else
                                        {
                                            // Placeholders take the form %func:par%, and func is
                                            // the text between the leading % and the first colon;
                                            // %dayvalues:L2% gives dayvalues. A %-cell with no
                                            // colon makes IndexOf return -1, Substring throws, and
                                            // the cell is skipped.
                                            string func = testo.Substring(1, testo.IndexOf(":") - 1);
                                            // par runs from after the colon up to, but not
                                            // including, the last character. For %dayvalues:L2%
                                            // (14 characters, colon at 10) this is Substring(11,
                                            // 2), which gives L2.
                                            string par = testo.Substring(testo.IndexOf(":") + 1, testo.Length - 1 - 1 - testo.IndexOf(":"));

                                            if (par.Substring(0, 1) == "L")
                                            {
                                                // L numbers count from one: L2 becomes index 1, the
                                                // second resolved component, and par is replaced by
                                                // that parameter's ID. A par without the L prefix is
                                                // used directly as a parameter ID.
                                                int parametroNumero = Convert.ToInt32(par.Substring(1, par.Length - 1)) - 1;

                                                EVEParameter parametroReport = componentsToReport[parametroNumero];
                                                par = parametroReport.parameterID.ToString();
                                            }

                                            // An unrecognized func leaves the cell text unchanged.
                                            switch (func)
                                            {
                                                case "dayvalues":

                                                    EVEParameter parametro = baseObject.searchByParameterId(Convert.ToInt32(par));
                                                    // The placeholder cell is overwritten with the
                                                    // parameter title, which becomes the column header.
                                                    book.setText(i, j, parametro.title);

                                                    Recorder.widgetFunction wf = (Recorder.widgetFunction)recorder_base.getWidget(parametro.uid);


                                                    List<object> res = null;
                                                    // Only Incremental recorder widgets supply values;
                                                    // for any other type only the title is written.
                                                    if (wf.dataType == "Incremental")
                                                    {
                                                        // Reads the counter data for the day of dt; the diff
                                                        // field of each entry is written as a number.
                                                        res = wf.readOneDayFromDate24Counter(dt);
                                                        if (res.Count > 0)
                                                        {
                                                            if (res != null)
                                                            {
                                                                int k = 0;
                                                                // Values go in the same column, starting directly
                                                                // below the header: a header at row 4 with 24
                                                                // entries fills rows 5 to 28 and overwrites whatever
                                                                // the template had there.
                                                                riga = i + 1;
                                                                for (int rigaTabella = riga; rigaTabella < riga + res.Count; rigaTabella++)
                                                                {
                                                                    book.setNumber(rigaTabella, j, ((dynamic)res[k]).diff);
                                                                    k++;
                                                                    Console.WriteLine(book.getText(rigaTabella, j));
                                                                }//fine for


                                                            }//fine if (res != null)
                                                        }//fine if>0
                                                    }//fine if












                                                    break;

                                                // Same layout as dayvalues, using the month read for
                                                // dt.
                                                case "monthvalues":

                                                    EVEParameter parametroMese = baseObject.searchByParameterId(Convert.ToInt32(par));
                                                    book.setText(i, j, parametroMese.title);

                                                    Recorder.widgetFunction wm = (Recorder.widgetFunction)recorder_base.getWidget(parametroMese.uid);


                                                    List<object> resMese = null;
                                                    if (wm.dataType == "Incremental")
                                                    {
                                                        resMese = wm.readOneMonthFromDateCounter(dt);
                                                        if (resMese.Count > 0)
                                                        {
                                                            if (resMese != null)
                                                            {
                                                                int k = 0;
                                                                riga = i + 1;
                                                                for (int rigaTabella = riga; rigaTabella < riga + resMese.Count; rigaTabella++)
                                                                {
                                                                    book.setNumber(rigaTabella, j, ((dynamic)resMese[k]).diff);
                                                                    k++;
                                                                    Console.WriteLine(book.getText(rigaTabella, j));
                                                                }//fine for


                                                            }//fine if (res != null)
                                                        }//fine if>0
                                                    }//fine if
                                                    

                                                    break;


                                                // Same layout again, using the year read for dt.
                                                case "yearvalues":

                                                    EVEParameter parametroAnno = baseObject.searchByParameterId(Convert.ToInt32(par));
                                                    book.setText(i, j, parametroAnno.title);

                                                    Recorder.widgetFunction wa = (Recorder.widgetFunction)recorder_base.getWidget(parametroAnno.uid);


                                                    List<object> resAnno = null;
                                                    if (wa.dataType == "Incremental")
                                                    {
                                                        resAnno = wa.readOneYearFromDateCounter(dt);
                                                        if (resAnno.Count > 0)
                                                        {
                                                            if (resAnno != null)
                                                            {
                                                                int k = 0;
                                                                riga = i + 1;
                                                                for (int rigaTabella = riga; rigaTabella < riga + resAnno.Count; rigaTabella++)
                                                                {
                                                                    book.setNumber(rigaTabella, j, ((dynamic)resAnno[k]).diff);
                                                                    k++;
                                                                    Console.WriteLine(book.getText(rigaTabella, j));
                                                                }//fine for


                                                            }//fine if (res != null)
                                                        }//fine if>0
                                                    }//fine if



                                                    break;

                                                    
                                            }
                                        }
                                    }
                                }
                            } catch (Exception resid)
                            {
                                // The exception is swallowed so the scan moves on to the next
                                // cell.
                                Console.WriteLine("problema excel in report");
                            }
                        }
                    }
                }

                // Recalculates formulas so that template cells depending on the filled values are
                // up to date before saving.
                book.recalc();
                // The path is fixed within dataFileFolder, so each run overwrites the previous
                // report.
                book.writeXLSX(System.IO.Path.Combine(baseObject.dataFileFolder, "report.xlsx"));

                baseObject.EVEdebug("Excel file written: " + System.IO.Path.Combine(baseObject.dataFileFolder, "report.xlsx"), null); ;

                //RECUPERO IL PLUGIN EMAIL
                EmailSend_Plugin.EmailSend_Base email_base = (EmailSend_Plugin.EmailSend_Base)(GarvoTix.PlugIn.globalComponentList.searchOriginalUID("EmailSend_Base"));
                // Without the EmailSend plugin the report is still written, but no mail is sent.
                if (email_base != null)
                {
                    // The uid of destination picks the email widget. sendEmail takes no arguments,
                    // so what it sends depends on how that widget is set up.
                    EmailSend.widgetFunction email_widget = (EmailSend.widgetFunction)email_base.getWidget(destination.uid);

                    if (email_widget != null)
                    {
                        baseObject.EVEdebug("Sending emails", null);

                        email_widget.sendEmail();
                    }
                    else
                    {
                        baseObject.EVEdebug("email non trovata", null);
                    }
                }
            }
            catch (Exception resid)
            {
                // Any failure outside the per-cell scan, including writing or mailing, ends this
                // report with only a console message. lastReportDate is already set, so the report
                // is not retried that day.
                Console.WriteLine(resid.Message);

            }
        }
    }
}

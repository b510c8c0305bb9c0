/*
 * Sends SMS messages through an HTTP gateway when a watched parameter changes. configure
 * subscribes sendSMSMessageEvent to one parameter's events, chosen by the edge setting, and starts
 * a sender thread. Each accepted event fills placeholders #1 to #4 in the message text with other
 * parameters' values and queues one msg per contact in the destinatari list. The sender thread
 * drains that shared queue, sends each message as an HTTP GET, then sleeps for one second. An
 * optional timer, started after each send, makes the handler drop events until it elapses.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net.Mail;
using System.Net;
using Logic.Components.EVE;
using Newtonsoft.Json;
using System.Net.Mime;
using System.IO;
using System.Collections.Concurrent;
using System.Timers;
using System.Net;
using System.IO;



namespace SMSSend
{
    public class widgetFunction:IDisposable
    {
        /// <summary>
        /// Used to look up parameters by numeric id and to write debug output.
        /// </summary>
        public SMSSend_Plugin.SMSSend_Base baseObject;
        /// <summary>
        /// Parameter id as text; configure converts it through Int16, so ids above 32767 throw
        /// OverflowException there.
        /// </summary>
        public string component;
        
        //smsdetails
        public string subject;
        /// <summary>
        /// Each infoN holds a parameter id as text whose value fills placeholder #N, or "" or
        /// "None" to leave that placeholder alone.
        /// </summary>
        public string info1;
        public string info2;
        public string info3;
        public string info4;
        public string image;
        public string content;
        public string tempContent;
        /// <summary>
        /// When "True", events where the previous and current values print the same are ignored.
        /// </summary>
        public string samevalue;
        /// <summary>
        /// Delay in seconds after a send during which further events are ignored; "0" or a null
        /// value means no delay.
        /// </summary>
        public string eventdelay;
        public string componentEnabled;
        /// <summary>
        /// JSON array of objects, each with a UId field holding the parameter id of a contact.
        /// </summary>
        public string destinatari;
        public enum edgeType { UpDown,Up,Down};
        public edgeType edgeInput;
        /// <summary>
        /// Matched exactly and case-sensitively in configure; text other than the six accepted
        /// spellings subscribes to nothing.
        /// </summary>
        public string edge;
        /// <summary>
        /// Read only to put its parameter id into a debug message.
        /// </summary>
        public EVEParameter mainComponent;
        //smtpserver
        public SmtpClient smtp;
        // The SMS gateway; the setting SMS_GATEWAY_URL (environment) points it elsewhere.
        public static string gatewayUrl = Environment.GetEnvironmentVariable("SMS_GATEWAY_URL") ?? "http://www.vendor.example/services/sms/send.php";

        public void Dispose()
        {

        }

        /// <summary>
        /// baseObject, component and edge must be set before this call. Each call with a non-null
        /// component adds a subscription and starts another sender thread on the same queue.
        /// </summary>
        public void configure ()
        {
            
                if (this.component != null)
                    {
                        EVEParameter temp = this.baseObject.searchByParameterId((Int32)Convert.ToInt16(this.component));
                        if (temp != null)
                        {
                            // The edge strings do not overlap, so each call subscribes to at most
                            // one of Change, toON or toOFF.
                            if (edge == "Up/Down" || edge == "Rising/Falling") { edgeInput = edgeType.UpDown; temp.Change += sendSMSMessageEvent; }
                            if (edge == "Up" || edge == "Rising") { edgeInput = edgeType.Up; temp.toON += sendSMSMessageEvent; }
                            if (edge == "Down" || edge == "Falling") { edgeInput = edgeType.Down; temp.toOFF += sendSMSMessageEvent; }
                        }
                        
                    // The thread gets the same queue the event handler fills, so messggiPendenti
                    // and the messages parameter refer to one object.
                    Thread t = new Thread(() => sendSMSs(this.messggiPendenti));
                    t.Start();
                    
                }
            
        }
        /// <summary>
        /// Runs as a don't-care window: while Enabled is true, sendSMSMessageEvent discards events.
        /// </summary>
        System.Timers.Timer interval = new System.Timers.Timer();

        /// <summary>
        /// One pending SMS: recipient name, number, subject and text, built per contact by the
        /// event handler.
        /// </summary>
        public class msg
        {
            public string nomeDestinatario;
            public string celDestinatario;
            public string oggetto;
            public string messaggio;
        }
         /// <summary>
         /// Written by the event handler and read by the sender thread; ConcurrentQueue lets the
         /// two threads share it without locks.
         /// </summary>
         ConcurrentQueue<msg> messggiPendenti = new ConcurrentQueue<msg>();
        /// <summary>
        /// Polls forever: it drains every queued message, then sleeps. Any exception in a pass ends
        /// that pass, and the remaining messages wait for the next one.
        /// </summary>
        public void sendSMSs(ConcurrentQueue<msg> messages)
        {
            while (true)
            {
                try
                {
                    while (messages.Count > 0)
                    {
                        Console.WriteLine("Messaggi SMS da spedire: " + messggiPendenti.Count);


                        msg temp;


                        Console.WriteLine("Sending SMS ");
                        // TryDequeue leaves temp null when another reader emptied the queue first,
                        // which the next check handles.
                        messggiPendenti.TryDequeue(out temp);


                        if (temp != null)
                        {

                            MemoryStream memorystream = new MemoryStream();
                            string licenseID = EVEBase.oEve.licenseID;
                            // A null number throws here and is caught by the outer catch, so that
                            // message is lost. A blank number is skipped without a request.
                            string dest = temp.celDestinatario.Trim();
                            if (dest != "")
                            {
                                // Removes a single leading plus so the gateway gets digits only,
                                // e.g. "+4470" becomes "4470".
                                if (dest.Substring(0, 1) == "+")
                                {
                                    dest = dest.Substring(1, dest.Length - 1);
                                }

                                this.baseObject.EVEdebug("Sending SMS to: " + temp.celDestinatario, null);
                                // Every value is percent-escaped, so spaces, & or # in the text
                                // cannot split the query. A null license id or text is sent as
                                // empty.
                                String url = gatewayUrl + "?licenseid=" + Uri.EscapeDataString(licenseID ?? "") + "&destnumber=" + Uri.EscapeDataString(dest) + "&message=" + Uri.EscapeDataString(temp.messaggio ?? "");

                                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                                string responseString = "";
                                try
                                {
                                    // GetResponse performs the GET. The response stream is opened
                                    // and closed without reading the body.
                                    using (WebResponse response = request.GetResponse())
                                    {
                                        using (Stream stream = response.GetResponseStream())
                                        {

                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failed request is only logged; the message is not put back
                                    // in the queue.
                                    Console.WriteLine(ex.Message);
                                    Console.WriteLine(ex.StackTrace);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {


                }

                // A newly queued message waits up to about one second before the next pass picks
                // it up.
                Thread.Sleep(1000);
            } }


        
        /// <summary>
        /// Filters out unwanted events, then builds the text once and queues a copy per recipient.
        /// The don't-care timer starts only after queuing.
        /// </summary>
        public void sendSMSMessageEvent(object sender, GarvoTix.ComponentChangeEventArgs ca)
        {
            try
            {
                EVEParameter componentReceived = (EVEParameter)sender;
                // Value-set and battery changes never trigger an SMS. They are checked both in the
                // event args and in the parameter's last change message.
                if (ca._msg.changeType == GarvoTix.Component.eChangeType.VALUESET) return;
                if (ca._msg.changeType == GarvoTix.Component.eChangeType.BATTERY) return;
                // The first change after start, when there is no previous value, is ignored.
                if (componentReceived.previousValue == null) return;
                if (this.samevalue != null)
                {
                    if (this.samevalue == "True")
                    {
                        // Compared as strings: previous 1 and current 1 give "1" == "1", so no
                        // SMS.
                        if (componentReceived.previousValue.ToString() == componentReceived.value.ToString()) return;
                    }
                }
                if (componentReceived.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.VALUESET) return;
                if (componentReceived.lastChangeMessage.changeType == GarvoTix.Component.eChangeType.BATTERY) return;


                
                bool value = ((EVEParameter)sender).getValueAsBoolean();

                // Events inside the window are logged and dropped, not delayed.
                if (interval.Enabled == true) { this.baseObject.EVEdebug("SMS ID:" + mainComponent.parameterID + " event received but i'm inside the don't care interval", null); return; }





                // Reset from content on every event so placeholders replaced last time are present
                // again.
                this.tempContent = this.content;
                // A non-numeric id makes Convert.ToInt32 throw; the outer catch then drops the
                // whole event. Replace is plain text, so "#1" also matches the start of "#10".
                if (info1 != "" && info1 != "None")
                {
                    EVEParameter temp = this.baseObject.searchByParameterId(Convert.ToInt32(info1));
                    this.tempContent = this.content;
                    // For a scenario selector, the current integer value indexes the JSON "values"
                    // array. With value 2 and entry 2 holding description "Night" and value "3",
                    // #1 becomes "Night (3)". The generic replacement below then finds no #1 left.
                    if (temp != null && temp.EVEComponentType == EVEComponentTypes.SCENARIOSELECTOR)
                    {

                        String x = temp.getCustomParameter("values");
                        dynamic o1 = JsonConvert.DeserializeObject<dynamic>(x);
                        int val = temp.getValueAsInt();

                        String description = (String)o1[val].description;
                        String value1 = (String)o1[val].value;
                        this.tempContent = this.tempContent.Replace("#1", description+" ("+value1+")");
                    }
                    if (temp != null) { this.tempContent = this.tempContent.Replace("#1", temp.getValueAsString()); }
                }
                // The blocks for #2, #3 and #4 copy the #1 logic, so a change to one needs the
                // same change in the others.
                if (info2 != "" && info2 != "None")
                {
                    EVEParameter temp = this.baseObject.searchByParameterId(Convert.ToInt32(info2));
                    if (temp != null && temp.EVEComponentType == EVEComponentTypes.SCENARIOSELECTOR)
                    {

                        String x = temp.getCustomParameter("values");
                        dynamic o1 = JsonConvert.DeserializeObject<dynamic>(x);
                        int val = temp.getValueAsInt();

                        String description = (String)o1[val].description;
                        String value1 = (String)o1[val].value;

                        this.tempContent = this.tempContent.Replace("#2", description + " (" + value1 + ")");
                    }
                    if (temp != null) { this.tempContent = this.tempContent.Replace("#2", temp.getValueAsString()); }
                }
                if (info3 != "" && info3 != "None")
                {
                    EVEParameter temp = this.baseObject.searchByParameterId(Convert.ToInt32(info3));
                    if (temp != null && temp.EVEComponentType == EVEComponentTypes.SCENARIOSELECTOR)
                    {

                        String x = temp.getCustomParameter("values");
                        dynamic o1 = JsonConvert.DeserializeObject<dynamic>(x);
                        int val = temp.getValueAsInt();

                        String description = (String)o1[val].description;
                        String value1 = (String)o1[val].value;

                        this.tempContent = this.tempContent.Replace("#3", description + " (" + value1 + ")");
                    }
                    if (temp != null) { this.tempContent = this.tempContent.Replace("#3", temp.getValueAsString()); }
                }
                if (info4 != "" && info4 != "None")
                {
                    EVEParameter temp = this.baseObject.searchByParameterId(Convert.ToInt32(info4));
                    if (temp != null && temp.EVEComponentType == EVEComponentTypes.SCENARIOSELECTOR)
                    {

                        String x = temp.getCustomParameter("values");
                        dynamic o1 = JsonConvert.DeserializeObject<dynamic>(x);
                        int val = temp.getValueAsInt();

                        String description = (String)o1[val].description;
                        String value1 = (String)o1[val].value;

                        this.tempContent = this.tempContent.Replace("#4", description + " (" + value1 + ")");
                    }
                    if (temp != null) { this.tempContent = this.tempContent.Replace("#4", temp.getValueAsString()); }
                }
                // Each UId goes through Int16 and must point to a parameter whose supportObject is
                // a Contact widget. Otherwise a cast throws, and recipients already queued keep
                // their messages.
                dynamic o= JsonConvert.DeserializeObject(this.destinatari);
                foreach (var r in o)
                {
                    String uid = r.UId;
                    var contatti = this.baseObject.searchByParameterId((Int32)Convert.ToInt16(uid));
                    Contact.widgetFunction contatto = (Contact.widgetFunction)contatti.supportObject;
                    msg messaggio = new msg();
                    messaggio.celDestinatario = contatto.phone;
                    messaggio.nomeDestinatario = contatto.name;
                    messaggio.oggetto = subject;
                    messaggio.messaggio = this.tempContent;

                    // Hands the message to the sender thread. The sender uses only the number and
                    // text; the name and subject are not sent.
                    messggiPendenti.Enqueue(messaggio);
                }
                
                    try
                    {
                        // Seconds as text: "30" gives a 30000 ms window. Non-numeric text throws,
                        // is caught below, and leaves no window.
                        int val = Convert.ToInt16(this.eventdelay);
                        if (val != 0)
                        {

                            interval.Interval = val * 1000;
                            // A handler is added every time a window starts. Each one only calls
                            // Stop, so extra calls have no further effect.
                            interval.Elapsed += Interval_Elapsed;
                            interval.Start();
                        }
                    }
                    catch (Exception)
                    {

                        
                    }

            }
            catch (Exception ex)
            {
                // Any other failure drops the event with only this console line.
                Console.WriteLine("SMS Problem");
            }
        }

        /// <summary>
        /// Stopping on the first tick limits the window to one interval even though the timer could
        /// repeat.
        /// </summary>
        private void Interval_Elapsed(object sender, ElapsedEventArgs e)
        {
            interval.Stop();
        }

        /// <summary>
        /// Builds an HTML mail from the same fields as msg. An empty recipient is replaced by a
        /// fixed fallback address and a fixed subject.
        /// </summary>
        public MailMessage prepareMessage(string nomeDestinatario, string SMSDestinatario, string oggetto, string messaggio)
        {

            if (SMSDestinatario == "")
            {
                SMSDestinatario = "support@vendor.example";
                oggetto = "Manca destinatario";
            }
            MailMessage message = new MailMessage();

            message.To.Add(new MailAddress(SMSDestinatario, nomeDestinatario));
            message.Body = messaggio;
            // image holds a camera parameter id as text, or "None" for no picture.
            if (this.image != "None")
            {

                message.AlternateViews.Add(getEmbeddeImage(messaggio));
            }
            message.Subject = oggetto;
            message.From = new MailAddress("myhouse@vendor.example", "EVE Message");
            // The body is treated as HTML, matching the HTML view that getEmbeddeImage builds.
            message.IsBodyHtml = true;
            return message;
        }

        /// <summary>
        /// Finds the camera plugin, then the camera widget whose parameter id matches image. It
        /// returns an HTML view with that camera's current JPEG embedded, or null when no widget
        /// matches.
        /// </summary>
        AlternateView getEmbeddeImage(String message)
        {
            var camera = (IPCameraImage_Plugin.IPCameraImage_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("IPCameraImage_Base"); //trovo il plugin ipcameraplugin
            if (camera.widgets.Count > 0)
            {
                foreach( IPCameraImage.widgetFunction ipcamera in camera.widgets)
                {
                    if (ipcamera.mainComponent.parameterID+"" == this.image)
                    {
                        byte[] image = ipcamera.getImage();
                        MemoryStream ms = new MemoryStream(image);
                        ContentType contentType = new ContentType();
                        contentType.MediaType = "image/jpeg";
                        contentType.Name = "image.jpg";
                        LinkedResource Img = new LinkedResource(ms, contentType);
                        // A fresh GUID per call ties the cid reference in the HTML to this
                        // resource only.
                        Img.ContentId = Guid.NewGuid().ToString();
                        string htmlBody = message + @"<br><br><br><img src='cid:" + Img.ContentId +@"'/>";
                        AlternateView AV =
        AlternateView.CreateAlternateViewFromString
        (htmlBody, null, MediaTypeNames.Text.Html);
                        AV.LinkedResources.Add(Img);
                        return AV;
                    }


                }
                // Reached when no camera widget's id equals image.
                return null;
            }
                else return null;
        }
    }
}

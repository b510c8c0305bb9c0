/*
 * Turns changes of a configured parameter into queued HTML emails and sends them on a background
 * thread through the first configured email account. configure hooks the parameter's Change event
 * and starts the sender thread. sendEmailMessageEvent filters each change by edge, fills the #1 to
 * #4 placeholders of the content template from other parameters, and enqueues one message per
 * destination contact. sendEmails drains the shared queue, building each message with
 * prepareMessage, which can embed a camera image and attach a report file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Logic.Components.EVE;
using System.Net;
using System.Net.Mime;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;

namespace EmailSend
{
    /// <summary>
    /// Holds one email widget's settings as strings (parameter ids, "None" or empty for unset) plus
    /// the queue shared between the event side and the sender thread.
    /// </summary>
    public class widgetFunction : IDisposable {
        public EmailSend_Plugin.EmailSend_Base baseObject;

        public EVEInfo mainComponent;

        /// <summary>
        /// When set to anything but null, empty or "None", each message gets the report file
        /// attached.
        /// </summary>
        public string report;
        public string component;
        public string subject;
        /// <summary>
        /// Parameter ids whose current values replace the placeholders #1 to #4 in content.
        /// </summary>
        public string info1;
        public string info2;
        public string info3;
        public string info4;
        /// <summary>
        /// Camera parameter id compared with each camera widget's parameterID, or "None" to send no
        /// image.
        /// </summary>
        public string image;
        public string content;
        /// <summary>
        /// Working copy of content after placeholder substitution, rebuilt on every event so
        /// content itself stays a template.
        /// </summary>
        public string tempContent;

        public string componentEnabled;

        /// <summary>
        /// JSON array of objects, each with a UId naming a contact parameter.
        /// </summary>
        public string destinations;

        public enum edgeType { UpDown, Up, Down }
        public edgeType edgeInput = edgeType.UpDown;

        /// <summary>
        /// Raw edge text read by configure; only the listed spellings change edgeInput, and any
        /// other text keeps the UpDown default.
        /// </summary>
        public string edge;

        /// <summary>
        /// Filled by sendEmailMessageEvent and drained by the sender thread; both sides lock on
        /// this queue.
        /// </summary>
        Queue<msg> messggiPendenti = new Queue<msg>();

        public void Dispose() { }
        /// <summary>
        /// If the component should be triggered bye a EVE component when changed 
        /// </summary>
        public void configure() {
            // A null or "None" component means no subscription, but the sender thread below is
            // still started so sendEmail can queue messages by hand.
            if (component != null)  // send emai message if something change
                if (component != "None") {
                    // The id is converted to a 16-bit integer, so text that is not a number in
                    // that range throws here.
                    Logic.Components.EVE.EVEParameter c = baseObject.searchByParameterId(Convert.ToInt16(component));
                    if (c != null) {

                        if (edge == "Up/Down" || edge == "Rising/Falling") edgeInput = edgeType.UpDown;
                        if (edge == "Up" || edge == "Rising") edgeInput = edgeType.Up;
                        if (edge == "Down" || edge == "Falling") edgeInput = edgeType.Down;

                        // Subscribes only when the parameter exists; later changes then reach
                        // sendEmailMessageEvent with the parameter as sender.
                        c.Change += sendEmailMessageEvent;
                    }
                }

            // Each call starts another thread that loops forever over the same queue.
            Thread thr = new Thread(() => sendEmails(messggiPendenti));
            thr.Start();
        }
        /// <summary>
        /// One queued email: recipient name and address, subject, HTML body, and an optional folder
        /// and file name for the attachment.
        /// </summary>
        public class msg {
            public string nomeDestinatario;
            public string emailDestinatario;
            public string oggetto;
            public string messaggio;
            public string path;
            public string filename;
        }

        /// <summary>
        /// Polls once per second; when messages are waiting, it sends them one after another before
        /// sleeping again.
        /// </summary>
        public void sendEmails(Queue<msg> messages) {
            while (true) {
                while (messages.Count > 0) {
                    Console.WriteLine("Messaggi EMAIL da spedire: " + messggiPendenti.Count);
                    EmailAccount_Plugin.EmailAccount_Base obe = (EmailAccount_Plugin.EmailAccount_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("EmailAccount_Base");
                    if (obe.widgets.Count > 0) {
                        // Only the first account widget is used.
                        account = obe.widgets[0];
                        Console.WriteLine("Sending email ");

                        // The SMTP client is built once from the account seen at that moment;
                        // later account changes are not applied while smtp is set.
                        if (smtp == null) {
                            smtp = new SmtpClient(account.SMTP, Convert.ToInt16(account.Port));
                            baseObject.EVEdebug("SMTP:" + account.SMTP + ":" + account.Port);

                            try {
                                if (account.SSL) {
                                    baseObject.EVEdebug("SSL Enabled");

                                    smtp.EnableSsl = true;
                                    smtp.UseDefaultCredentials = false;
                                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

                                    // Process-wide setting: a server certificate is accepted only
                                    // when validation reports no policy errors.
                                    ServicePointManager.ServerCertificateValidationCallback = delegate(Object s,
                                      System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                      System.Security.Cryptography.X509Certificates.X509Chain chain,
                                      System.Net.Security.SslPolicyErrors sslPolicyErrors)
                                    { return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None; };
                                    // Also process-wide; it allows TLS 1.0, 1.1 and 1.2 for every
                                    // connection in the application, not just this client.
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

                                    NetworkCredential nc = new NetworkCredential(account.Username, account.Password);

                                    smtp.Credentials = nc;
                                    // Timeout is in milliseconds, so a send may wait up to 20
                                    // seconds.
                                    smtp.Timeout = 20000;
                                }
                                else {
                                    smtp.EnableSsl = false;
                                    smtp.UseDefaultCredentials = false;
                                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

                                    NetworkCredential nc = new NetworkCredential(account.Username, account.Password);

                                    smtp.Credentials = nc;
                                    smtp.Timeout = 20000;
                                }
                            }
                            catch (Exception ex) {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                        try {

                            string filename = string.Empty;

                            msg m;
                            // The message leaves the queue before sending, so a failed Send is
                            // only logged and the message is not retried.
                            lock (messggiPendenti) m = messggiPendenti.Dequeue();

                            MailMessage msxMail = prepareMessage(m.nomeDestinatario, m.emailDestinatario, m.oggetto, m.messaggio, m.path, m.filename);

                            baseObject.EVEdebug("TRY finale to " + msxMail.To);
                            baseObject.EVEdebug("TRY finale sender " + msxMail.Sender);

                            try {
                                smtp.Send(msxMail);
                            }
                            catch (Exception ex) {
                                baseObject.EVEdebug("EMAIL SEND PROBLEM");
                                baseObject.EVEdebug(ex.Message);
                            }

                            Console.WriteLine(DateTime.Now.ToString() + " Email spedita a: " + msxMail.To.ToString() + " - " + msxMail.Subject);
                            msxMail.Dispose();

                        }
                        catch (Exception ex) {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Manual trigger: passing a null sender skips the startup and edge checks.
        /// </summary>
        public void sendEmail() {
            sendEmailMessageEvent(null,null);
        }

        /// <summary>
        /// Send to the Email endpoint a email when an EVE parameter component change
        /// </summary>
        /// <param name="sender"></param>
        public void sendEmailMessageEvent(Object sender = null, GarvoTix.ComponentChangeEventArgs ca = null) {
            // Edge filtering applies only to real parameter events.
            if (sender != null) {
                // A null previousValue marks the first event raised at startup, which sends
                // nothing.
                if (((EVEParameter)sender).previousValue == null) return;   // the startup forced event

                bool state = ((EVEParameter)sender).getValueAsBoolean();

                // Example: with edge "Rising" (Up), a change to true sends and a change to false
                // returns here; UpDown passes both.
                if (edgeInput == edgeType.Up && !state) return;
                if (edgeInput == edgeType.Down && state) return;
            }

            EmailAccount_Plugin.EmailAccount_Base obe = (EmailAccount_Plugin.EmailAccount_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("EmailAccount_Base");
            // Without any email account widget nothing is queued.
            if (obe.widgets.Count > 0) {
                tempContent = content;
                EmailAccount.widgetFunction wef = obe.widgets[0];

                if (info1 != ""  && info1 != "None") {
                    EVEParameter p1 = baseObject.searchByParameterId(Convert.ToInt32(info1));
                    tempContent = content;
                    // For a combobox the stored value is an item index into the JSON "values"
                    // list. Example: values
                    // [{"description":"Off","value":"0"},{"description":"On","value":"1"}] with
                    // index 1 turns #1 into "On (1)".
                    if (p1 != null && p1.EVEComponentType == EVEComponentTypes.COMBOBOX) {
                        string values = ((EVEBase)p1).getCustomParameter("values");
                        dynamic list = JsonConvert.DeserializeObject<dynamic>(values);

                        int itemIndex = ((GarvoTix.Component)p1).getValueAsInt();

                        dynamic item = list[itemIndex];

                        string desc = item.description;

                        string value = item.value;

                        tempContent = tempContent.Replace("#1", desc + " (" + value + ")");
                    }

                    // Replace swaps every occurrence, so after a combobox substitution no #1 is
                    // left and this line changes nothing; for other types it inserts the plain
                    // string value.
                    if (p1 != null) {
                        tempContent = tempContent.Replace("#1", ((EVEParameter)p1).getValueAsString());
                    }
                }

                // Same substitution as #1, applied to #2 in the already partly filled text.
                if (info2 != "" && info2 != "None") {
                    EVEParameter p2 = baseObject.searchByParameterId(Convert.ToInt32(info2));
                    if (p2 != null && p2.EVEComponentType == EVEComponentTypes.COMBOBOX) {
                        string values = ((EVEBase)p2).getCustomParameter("values");
                        dynamic list = JsonConvert.DeserializeObject<dynamic>(values);

                        int itemIndex = ((GarvoTix.Component)p2).getValueAsInt();

                        dynamic item = list[itemIndex];

                        string desc = item.description;

                        string value = item.value;

                        tempContent = tempContent.Replace("#2", desc + " (" + value + ")");
                    }

                    if (p2 != null) {
                        tempContent = tempContent.Replace("#2", ((EVEParameter)p2).getValueAsString());
                    }
                }

                // Same substitution for #3.
                if (info3 != "" && info3 != "None") {
                    EVEParameter p3 = baseObject.searchByParameterId(Convert.ToInt32(info3));

                    if (p3 != null && p3.EVEComponentType == EVEComponentTypes.COMBOBOX) {
                        string values = ((EVEBase)p3).getCustomParameter("values");
                        dynamic list = JsonConvert.DeserializeObject<dynamic>(values);

                        int itemIndex = ((GarvoTix.Component)p3).getValueAsInt();

                        dynamic item = list[itemIndex];

                        string desc = item.description;

                        string value = item.value;

                        tempContent = tempContent.Replace("#3", desc + " (" + value + ")");
                    }
                    if (p3 != null) {
                        tempContent = tempContent.Replace("#3", ((EVEParameter)p3).getValueAsString());
                    }
                }
                
                // Same substitution for #4.
                if (info4 != "" && info4 != "None") {
                    EVEParameter p4 = baseObject.searchByParameterId(Convert.ToInt32(info4));

                    if (p4 != null && p4.EVEComponentType == EVEComponentTypes.COMBOBOX) {
                        string values = ((EVEBase)p4).getCustomParameter("values");
                        dynamic list = JsonConvert.DeserializeObject<dynamic>(values);

                        int itemIndex = ((GarvoTix.Component)p4).getValueAsInt();

                        dynamic item = list[itemIndex];

                        string desc = item.description;

                        string value = item.value;

                        tempContent = tempContent.Replace("#4", desc + " (" + value + ")");
                    }

                    if (p4 != null) {
                        tempContent = tempContent.Replace("#4", ((EVEParameter)p4).getValueAsString());
                    }
                }

                if (destinations != null) {
                    dynamic mails =
                    JsonConvert.DeserializeObject(destinations);

                    // Each destination must resolve to a parameter whose supportObject is a
                    // Contact widget; every contact gets the same subject and filled body.
                    foreach (dynamic o in mails) {
                        string UId = o.UId;
                        GarvoTix.Component comp = baseObject.searchByParameterId(Convert.ToInt16(UId));
                        Contact.widgetFunction cwf = (Contact.widgetFunction)comp.supportObject;

                        msg newMessage = new msg();

                        newMessage.emailDestinatario = cwf.email;
                        newMessage.nomeDestinatario = cwf.name;
                        newMessage.oggetto = subject;
                        newMessage.messaggio = tempContent;

                        if (report != "None" && report != "" && report != null) {
                            // The report is read from plugins/Report/data under the executable's
                            // folder, always as report.xlsx.
                            string workingDirectory = GarvoTix.PlugIn.exeFolder();
                            string path = Path.Combine(workingDirectory, "plugins", "Report", "data");

                            newMessage.path = path;
                            newMessage.filename = "report.xlsx";
                        }

                        // Locked because the sender thread dequeues from this queue at the same
                        // time.
                        lock (messggiPendenti) messggiPendenti.Enqueue(newMessage);
                    }
                }
                else baseObject.EVEdebug("Destination emails not present on email component " + mainComponent.uid);
            }
        }

        public MailMessage prepareMessage(string nomeDestinatario, string emailDestinatario, string oggetto, string messaggio, string path = "", string filename = "") {

            // An empty recipient is replaced by a fixed fallback address, and the subject by a
            // fixed notice, so the message still goes somewhere.
            if (emailDestinatario == "") {
                emailDestinatario = "support@mailer.example";
                oggetto = "Manca destinatario";
            }

            MailMessage mail = new MailMessage();

            mail.To.Add(new MailAddress(emailDestinatario, nomeDestinatario));

            // The plain body stays set even when an image view is added below.
            mail.Body = messaggio;    // just fill out with body

            if (image != "None") {
                // The alternate view carries the same text plus the inline image; without a
                // matching camera widget it is null and only the plain body is sent.
                AlternateView av = getEmbeddeImage(messaggio);
                if (av != null) mail.AlternateViews.Add(av);
            }

            if (path != "" && path != null) {
                try {
                    // The whole file is read into memory; any failure, such as a missing file, is
                    // swallowed and the mail is sent without the attachment.
                    Attachment at = new Attachment(new MemoryStream(File.ReadAllBytes(Path.Combine(path, filename))), new ContentType("application/vnd.ms-excel"));
                    // The attachment name is fixed whatever filename was passed.
                    at.Name = "report.xlsx";
                    mail.Attachments.Add(at);
                }
                catch { }
            }

            mail.Subject = oggetto;
            mail.From = new MailAddress("info@mailer.example", "EVE Message");
            // Both the body and the alternate view are treated as HTML, so message text is not
            // escaped.
            mail.IsBodyHtml = true;
            return mail;
        }

        /// <summary>
        /// First account widget, refreshed on each pass of sendEmails before the client is built.
        /// </summary>
        EmailAccount.widgetFunction account;

        public SmtpClient smtp;

        /// <summary>
        /// Get the mime encode embedded image content
        /// </summary>
        /// <returns></returns>
        AlternateView getEmbeddeImage(string message) {
            // return the IPCameraImage as LinkedResource with media MIME, If configured outvput widget none!

            IPCameraImage_Plugin.IPCameraImage_Base obe = (IPCameraImage_Plugin.IPCameraImage_Base)GarvoTix.PlugIn.globalComponentList.searchOriginalUID("IPCameraImage_Base");
            if (obe.widgets.Count > 0) {
                foreach (var o in obe.widgets) {
                    // Matches the configured image id against each camera's parameter id as text;
                    // the first match wins.
                    if (o.mainComponent.parameterID.ToString() == image) {
                        byte[] imageBytes = o.getImage();

                        MemoryStream byteArrayStream = new MemoryStream(imageBytes);

                        System.Net.Mime.ContentType imageType = new ContentType();

                        imageType.MediaType = "image/jpeg";
                        imageType.Name = "image.jpg";

                        LinkedResource imageResource = new LinkedResource(byteArrayStream, imageType);
                        // A fresh GUID ties the linked resource to the cid reference in the HTML
                        // body.
                        imageResource.ContentId = Guid.NewGuid().ToString();

                        // The image is appended after the message text, separated by three line
                        // breaks.
                        string body = message + "<br><br><br><img src='cid:" + imageResource.ContentId + "'/>";
                        AlternateView avHtml = AlternateView.CreateAlternateViewFromString
                           (body, null, MediaTypeNames.Text.Html);

                        avHtml.LinkedResources.Add(imageResource);

                        return avHtml;
                    }
                }
                // No camera widget matched the configured id.
                return null;
            }
            else return null;
        }
    }
}

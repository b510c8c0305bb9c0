using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GarvoTix;
using Logic.Components.EVE;
using MessagingServices;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// Messaging plug-ins (EmailAccount, Contact, EmailSend, SMSSend, Notifications): each plug-in
    /// is set up as Main does against EVE Base on the EVE stand-in, whose project carries the
    /// plug-ins' settings; mail goes to the SMTP sink, SMS and pushes to the web services stand-in
    /// (stubs/MessagingServices) on loopback, reached through the settings that replace the
    /// vendor addresses. Run inside ../shared/netns-run.sh.
    /// </summary>
    [Collection("EVE")]
    public class MessagingTests
    {
        const string License = "STANDIN-0000";

        static JObject Param(int id, string type, object customData = null, string title = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.Messaggi.P" + id,
                ["usertitle"] = title ?? "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        /// <summary>EVE Base on the stand-in, then the plug-ins as Main sets them up.</summary>
        static EveStandIn StartProgram(string project, params PlugIn[] plugins)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            List<Component> added = new List<Component>();
            foreach (PlugIn plugin in plugins)
            {
                plugin.Init();
                ComponentList list;
                plugin.Setup(out list);
                foreach (Component c in list.toList())
                {
                    PlugIn.globalComponentList.Add(c);
                    added.Add(c);
                }
            }
            foreach (Component c in added)
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            eve.EveBase.OnComponentsDataReady();
            foreach (EVESuperBase b in added.OfType<EVESuperBase>())
                Assert.True(EveStandIn.WaitFor(() => b.initCompleted, 20000), b.originalUID + " did not complete");
            return eve;
        }

        static object Contact(string name, string email, string phone)
        {
            return new { plugin = "contact", name = name, email = email, phone = phone };
        }

        static string SendTo(params int[] contacts)
        {
            return new JArray(contacts.Select(c => new JObject { ["UId"] = c.ToString() })).ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>The decoded text of the MIME parts of a mail (bodies in base64 or quoted-printable).</summary>
        static string Decoded(MailReceived m)
        {
            string text = m.Data;
            foreach (string part in m.Data.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None))
            {
                try { text += "\n" + System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(part.Replace("\r\n", ""))); }
                catch (FormatException) { }
            }
            return text.Replace("=\r\n", "").Replace("=3D", "=");
        }

        /// <summary>Sets the value of an internal static field of the program (a setting).</summary>
        static void SetStatic(string type, string field, object value)
        {
            typeof(EVEBase).Assembly.GetType(type).GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
        }

        [Fact]
        public void EmailSend_mails_the_contacts_on_the_edge_with_the_infos_the_camera_image_and_the_report()
        {
            string reportFile = Path.Combine(PlugIn.exeFolder(), "plugins", "Report", "data", "report.xlsx");
            bool ownReport = !File.Exists(reportFile);
            if (ownReport)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(reportFile));
                File.WriteAllBytes(reportFile, new byte[] { 0x50, 0x4B, 0x03, 0x04, 1, 2, 3 });
            }
            try
            {
                using (SmtpSink smtp = new SmtpSink())
                using (DeviceStandIns.IpCamera camera = new DeviceStandIns.IpCamera())
                {
                    // EmailSend reads the account's port as an Int16
                    for (int port = new Random().Next(20000, 30000); smtp.Port == 0; port++)
                        try { smtp.Start(port); } catch (System.Net.Sockets.SocketException) { }
                    camera.Start();
                    string project = Project(
                        Param(20, "switch", null, "Porta"),
                        Param(21, "text"),
                        Param(22, "text", new { plugin = "emailAccount", SMTP = "127.0.0.1", Port = smtp.Port.ToString(), Username = "casa", Password = "segreta", ssl = "false" }),
                        Param(23, "text", Contact("Mario Rossi", "mario@casa.example", "+39333111222")),
                        Param(24, "text", Contact("Anna Bianchi", "anna@casa.example", "")),
                        Param(25, "text", new { plugin = "ipcameraimage", imagepath = "http://admin:admin@127.0.0.1:" + camera.Port + camera.Path }),
                        Param(26, "text", new
                        {
                            plugin = "emailMessage", component = "20", edge = "Up", subject = "Porta aperta",
                            content = "Temperatura #1", info1 = "21", info2 = "None", info3 = "None", info4 = "None",
                            image = "25", report = "report", sendTo = SendTo(23, 24)
                        }));
                    using (EveStandIn eve = StartProgram(project, new EmailAccount_Plugin.EmailAccount_Plugin(), new Contact_Plugin.Contact_Plugin(),
                        new IPCameraImage_Plugin.IPCameraImage_Plugin(), new EmailSend_Plugin.EmailSend_Plugin()))
                    {
                        eve.Set(21, "21.5");
                        eve.Set(20, "0");
                        Thread.Sleep(300);
                        eve.Set(20, "1");

                        MailReceived toMario = smtp.WaitFor(m => m.To.Contains("mario@casa.example"), 20000);
                        MailReceived toAnna = smtp.WaitFor(m => m.To.Contains("anna@casa.example"), 20000);
                        Assert.NotNull(toMario);
                        Assert.NotNull(toAnna);
                        Assert.Equal("info@mailer.example", toMario.From);
                        Assert.Contains("Subject: Porta aperta", toMario.Data);
                        string text = Decoded(toMario);
                        Assert.Contains("Temperatura 21.5", text);
                        Assert.Contains("<img src='cid:", text);
                        Assert.Contains("image/jpeg", toMario.Data);
                        Assert.Contains("report.xlsx", toMario.Data);
                        Assert.Contains("report.xlsx", toAnna.Data);
                        // the sent mails no longer hold the file
                        Assert.True(EveStandIn.WaitFor(() => { File.Open(reportFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose(); return true; }));

                        // the edge is "Up": going off sends nothing
                        eve.Set(20, "0");
                        Thread.Sleep(2500);
                        Assert.Equal(2, smtp.Messages.Count);
                    }
                }
            }
            finally
            {
                if (ownReport)
                    File.Delete(reportFile);
            }
        }

        [Fact]
        public void SMSSend_calls_the_gateway_once_per_contact_and_keeps_quiet_for_the_event_delay()
        {
            using (WebServices web = new WebServices())
            {
                web.Start();
                SMSSend.widgetFunction.gatewayUrl = web.BaseUrl + "/services/sms/send.php";
                string project = Project(
                    Param(30, "switch"),
                    Param(31, "text"),
                    Param(32, "text", Contact("Mario Rossi", "mario@casa.example", "+39333111222")),
                    Param(33, "text", Contact("Anna Bianchi", "anna@casa.example", "3470000000")),
                    Param(34, "text", new
                    {
                        plugin = "sms", component = "30", edge = "Up", subject = "Allarme", content = "Allarme zona #1",
                        info1 = "31", info2 = "None", info3 = "None", info4 = "None", samevalue = "False", eventdelay = "3",
                        sendTo = SendTo(32, 33)
                    }));
                using (EveStandIn eve = StartProgram(project, new Contact_Plugin.Contact_Plugin(), new SMSSend_Plugin.SMSSend_Plugin()))
                {
                    eve.Set(31, "cucina");
                    eve.Set(30, "0");
                    Thread.Sleep(300);
                    eve.Set(30, "1");

                    Request mario = web.WaitFor("/services/sms/send.php", r => r.Query["destnumber"] == "39333111222", 20000);
                    Assert.NotNull(mario);
                    Assert.Equal(License, mario.Query["licenseid"]);
                    Assert.Equal("Allarme zona cucina", mario.Query["message"]);
                    Assert.NotNull(web.WaitFor("/services/sms/send.php", r => r.Query["destnumber"] == "3470000000"));

                    // a second alarm inside the 3 s delay is dropped
                    eve.Set(30, "0");
                    Thread.Sleep(200);
                    eve.Set(30, "1");
                    Thread.Sleep(2000);
                    Assert.Equal(2, web.Received("/services/sms/send.php").Count);
                }
            }
        }

        [Fact]
        public void SMSSend_with_an_info_naming_an_unknown_id_still_sends_the_sms()
        {
            using (WebServices web = new WebServices())
            {
                web.Start();
                SMSSend.widgetFunction.gatewayUrl = web.BaseUrl + "/services/sms/send.php";
                string project = Project(
                    Param(35, "switch"),
                    Param(36, "text", Contact("Mario Rossi", "mario@casa.example", "3331112222")),
                    Param(37, "text", new
                    {
                        plugin = "sms", component = "35", edge = "Up", subject = "Allarme", content = "Allarme #1",
                        info1 = "39", info2 = "None", info3 = "None", info4 = "None", samevalue = "False", eventdelay = "0",
                        sendTo = SendTo(36)
                    }));
                using (EveStandIn eve = StartProgram(project, new Contact_Plugin.Contact_Plugin(), new SMSSend_Plugin.SMSSend_Plugin()))
                {
                    eve.Set(35, "0");
                    Thread.Sleep(300);
                    eve.Set(35, "1");
                    Request sms = web.WaitFor("/services/sms/send.php", r => r.Query["destnumber"] == "3331112222", 10000);
                    Assert.NotNull(sms);
                    Assert.Equal("Allarme #1", sms.Query["message"]);
                }
            }
        }

        [Fact]
        public void Notifications_push_the_event_to_the_devices_of_the_users_registered_for_the_licence()
        {
            using (WebServices web = new WebServices())
            {
                web.Start();
                SetStatic("msNotificationSettings", "registryUrl", web.BaseUrl + "/services/everequest.php");
                SetStatic("msNotificationSettings", "certificatesUrl", web.BaseUrl + "/download/certificates/");
                Environment.SetEnvironmentVariable("PUSHSHARP_GCM_URL", web.BaseUrl + "/gcm/send");
                Environment.SetEnvironmentVariable("PUSHSHARP_APNS_URL", web.BaseUrl + "/3/device/");
                web.Devices.Add(new Device { LicenseID = License, Username = "mario", DeviceType = "android", DeviceID = "reg-mario" });
                web.Devices.Add(new Device { LicenseID = License, Username = "mario", DeviceType = "wns", DeviceID = web.BaseUrl + "/wns/mario-pc" });
                // not pushed: a user not chosen, another licence, an application the program does not know
                web.Devices.Add(new Device { LicenseID = License, Username = "luigi", DeviceType = "android", DeviceID = "reg-luigi" });
                web.Devices.Add(new Device { LicenseID = "ALTRA-LICENZA", Username = "mario", DeviceType = "android", DeviceID = "reg-altra" });
                web.Devices.Add(new Device { LicenseID = License, Username = "mario", DeviceType = "android", DeviceID = "reg-x", ApplicationType = "_Altro" });

                string project = Project(
                    Param(40, "switch"),
                    Param(41, "text"),
                    Param(42, "text", new
                    {
                        plugin = "notification", componentEnabled = true, component = "40", edge = "rising",
                        users = "[\"mario\",\"anna\"]", content = "Porta aperta", info1 = "41", info2 = "None", info3 = "None", info4 = "None"
                    }, "Ingresso"));
                using (EveStandIn eve = StartProgram(project, new Notifications_Plugin.Notifications_Plugin()))
                {
                    eve.Set(41, "ore 12");
                    eve.Set(40, "1");

                    Request gcm = web.WaitFor("/gcm/send", null, 20000);
                    Assert.NotNull(gcm);
                    JObject message = JObject.Parse(gcm.Body);
                    Assert.Equal(new[] { "reg-mario" }, message["registration_ids"].Select(t => (string)t).ToArray());
                    Assert.Equal(eve.Parameter(42).title, (string)message["data"]["title"]);
                    Assert.Equal("Porta aperta" + Environment.NewLine + "ore 12", (string)message["data"]["text"]);
                    Assert.Equal("eve", (string)message["data"]["notification_profile"]);
                    Assert.Equal("40", (string)message["data"]["reference_component"]);
                    Assert.Equal("key=YOUR_EVE_ANDROID_AUTH_TOKEN", gcm.Headers["Authorization"]);

                    Request wns = web.WaitFor("/wns/mario-pc");
                    Assert.NotNull(wns);
                    Assert.Contains("Porta aperta", wns.Body);

                    Thread.Sleep(1000);
                    Assert.Single(web.Received("/gcm/send"));
                    Assert.Equal(License, web.Received("/services/everequest.php").Last().Query["par1"]);
                }
            }
        }

        [Fact]
        public void Notifications_push_a_text_with_quotes()
        {
            using (WebServices web = new WebServices())
            {
                web.Start();
                SetStatic("msNotificationSettings", "registryUrl", web.BaseUrl + "/services/everequest.php");
                SetStatic("msNotificationSettings", "certificatesUrl", web.BaseUrl + "/download/certificates/");
                Environment.SetEnvironmentVariable("PUSHSHARP_GCM_URL", web.BaseUrl + "/gcm/send");
                web.Devices.Add(new Device { LicenseID = License, Username = "mario", DeviceType = "android", DeviceID = "reg-mario" });
                string project = Project(Param(40, "switch"), Param(42, "text", new
                {
                    plugin = "notification", componentEnabled = true, component = "40", edge = "rising",
                    users = "[\"mario\"]", content = "Porta \"garage\" aperta", info1 = "None", info2 = "None", info3 = "None", info4 = "None"
                }, "Ingresso"));
                using (EveStandIn eve = StartProgram(project, new Notifications_Plugin.Notifications_Plugin()))
                {
                    eve.Set(40, "1");
                    Request gcm = web.WaitFor("/gcm/send", null, 20000);
                    Assert.NotNull(gcm);
                    Assert.StartsWith("Porta \"garage\" aperta", (string)JObject.Parse(gcm.Body)["data"]["text"]);
                }
            }
        }

        [Fact]
        public void Settings_pages_save_the_status_and_follow_the_switch()
        {
            using (EveStandIn eve = StartProgram(Project(Param(50, "switch")), new EmailAccount_Plugin.EmailAccount_Plugin(),
                new Contact_Plugin.Contact_Plugin(), new EmailSend_Plugin.EmailSend_Plugin(), new SMSSend_Plugin.SMSSend_Plugin(),
                new Notifications_Plugin.Notifications_Plugin()))
            {
                foreach (string name in new[] { "EmailAccount", "Contact", "EmailSend", "SMSSend", "Notifications" })
                {
                    EVESuperBase b = (EVESuperBase)PlugIn.globalComponentList.searchOriginalUID(name + "_Base");
                    Component onOff = PlugIn.globalComponentList.searchUID(name + "OnOff");
                    b.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"x\",\"pluginStatus\":\"disabled\"}");
                    Assert.Equal("false", onOff.value.ToString().ToLower());
                    Assert.Equal("disabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
                    onOff.updateValue("true");
                    b.updateComponentFromLogic(onOff);
                    Assert.Equal("enabled", (string)JObject.Parse(b.getInfo())["pluginStatus"]);
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GarvoTix;
using jalrovex.booked;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Logic.Tests
{
    /// <summary>
    /// RoomBooking: the room panel fed by a BookedScheduler server (the stand-in stubs/BookedServer on
    /// loopback), set up as Main does (Init, Setup, initAfterConfigLoad) against EVE Base on the EVE
    /// stand-in; and the rules of msCalendarService's BookedScheduler backend.
    /// </summary>
    [Collection("EVE")]
    public class RoomBookingTests
    {
        private static JObject Param(int id, string type, object customData = null)
        {
            return new JObject
            {
                ["UId"] = id.ToString(),
                ["type"] = type,
                ["name"] = "Casa.P" + id,
                ["usertitle"] = "P" + id,
                ["customData"] = customData == null ? "" : JObject.FromObject(customData).ToString(Newtonsoft.Json.Formatting.None),
                ["tags"] = "",
                ["icons"] = new JArray()
            };
        }

        private static string Project(params JObject[] components)
        {
            JObject p = JObject.Parse(EveStandIn.DefaultProjectJson);
            p["Components"] = new JArray(components);
            return p.ToString();
        }

        private static EveStandIn StartProgram(string project, PlugIn plugin)
        {
            EVESuperBase.searchList.Clear();
            EveStandIn eve = EveStandIn.Start(project);
            eve.StartEveBase();
            Assert.True(eve.WaitReady(), "EVE Base not ready");
            plugin.Init();
            ComponentList list;
            plugin.Setup(out list);
            List<Component> added = list.toList().ToList();
            foreach (Component c in added)
                PlugIn.globalComponentList.Add(c);
            foreach (Component c in added)
                c.initAfterConfigLoad(PlugIn.globalComponentList);
            eve.EveBase.OnComponentsDataReady();
            return eve;
        }

        private static BookedServer.Server StartBooked(out int room, out int owner, out int guest)
        {
            BookedServer.Server booked = new BookedServer.Server();
            booked.Start();
            owner = booked.AddUser("sala", "segreta", "Luca", "Verdi", "luca.verdi@example.org");
            guest = booked.AddUser("mario", "x", "Mario", "Rossi", "mario.rossi@example.org");
            room = booked.AddResource("Sala Blu");
            booked.AddResource("Sala Rossa");
            return booked;
        }

        [Fact]
        public void BookedScheduler_meeting_reaches_the_room_panel_and_runs_the_scenarios()
        {
            int room, owner, guest;
            using (BookedServer.Server booked = StartBooked(out room, out owner, out guest))
            {
                DateTime now = DateTime.Now;
                DateTime startA = now.AddMinutes(-10);
                DateTime endA = now.AddSeconds(8);
                booked.Reserve(room, owner, "Riunione A", startA, endA, new[] { guest }, new[] { "anna.bianchi@example.org" });
                // The before scene runs one minute ahead of B: 10 s from now.
                string b = booked.Reserve(room, owner, "Riunione B", now.AddSeconds(70), now.AddMinutes(30));

                string project = Project(
                    Param(1301, "text"),
                    Param(1302, "text"),
                    Param(1303, "text"),
                    Param(1304, "text"),
                    Param(1305, "text"),
                    Param(1306, "switch"),
                    Param(1307, "scenario"),
                    Param(1308, "scenario"),
                    Param(1300, "text", new
                    {
                        plugin = "room_booking", servertype = "bookedscheduler", domain = booked.Address,
                        username = "sala", password = "segreta", calendarname = "sala blu", updatetime = "1",
                        title = "1301", start = "1302", end = "1303", duration = "1304", guests = "1305",
                        meetinginprogress = "1306", scenerybefore = "1307", startsceneryoffset = 1,
                        sceneryafter = "1308", endsceneryoffset = 0, timerequests = 2, vacanttext = "Libera", locale = "it-it"
                    }));
                using (EveStandIn eve = StartProgram(project, new RoomBooking_Plugin.RoomBooking_Plugin()))
                {
                    RoomBooking_Plugin.RoomBooking_Base rb = (RoomBooking_Plugin.RoomBooking_Base)PlugIn.globalComponentList.searchOriginalUID("RoomBooking_Base");
                    Assert.True(EveStandIn.WaitFor(() => rb.initCompleted, 20000), "RoomBooking_Base did not complete");

                    // Meeting A is on: its title, times, duration and guests, and the room is busy.
                    Assert.NotNull(eve.WaitWrite(1301, v => v == "Riunione A"));
                    Assert.NotNull(eve.WaitWrite(1302, v => v == startA.ToString("dd/MM/yyyy HH:mm")));
                    Assert.NotNull(eve.WaitWrite(1303, v => v == endA.ToString("dd/MM/yyyy HH:mm")));
                    Assert.NotNull(eve.WaitWrite(1304, v => v == "00:10"));
                    Assert.NotNull(eve.WaitWrite(1305, v => v == "{  \"type\": \"stringlist\",  \"data\": [\"0\",\"Mario Rossi\",\"1\",\"Anna Bianchi \"]}"));
                    Assert.NotNull(eve.WaitWrite(1306, v => v == "1"));

                    // A ends: the after scene runs, B is next (room free), and a minute before B the before scene runs.
                    Assert.NotNull(eve.WaitWrite(1308, v => v == "1", 15000));
                    Assert.NotNull(eve.WaitWrite(1301, v => v == "Riunione B"));
                    Assert.NotNull(eve.WaitWrite(1306, v => v == "0"));
                    Assert.NotNull(eve.WaitWrite(1307, v => v == "1", 15000));

                    // B is cancelled on the server: the panel shows the vacant text and clears the times.
                    booked.Cancel(b);
                    Assert.NotNull(eve.WaitWrite(1301, v => v == "Libera"));
                    Assert.NotNull(eve.WaitWrite(1302, v => v == ""));

                    // Settings page: pluginconfig saves and sets the on/off switch, the switch saves the status.
                    Component onOff = PlugIn.globalComponentList.searchUID("RoomBookingOnOff");
                    rb.updateInfo("{\"configFileVersion\":\"1.0\",\"error\":0,\"description\":\"RoomBooking_Plugin\",\"pluginStatus\":\"enabled\"}");
                    Assert.Equal("true", onOff.value.ToString().ToLower());
                    Assert.Equal("enabled", (string)JObject.Parse(rb.getInfo())["pluginStatus"]);
                    onOff.updateValue("false");
                    rb.updateComponentFromLogic(onOff);
                    Assert.Equal("disabled", (string)JObject.Parse(rb.getInfo())["pluginStatus"]);
                }
            }
        }

        [Fact]
        public void BookedScheduler_gives_the_rooms_meetings_not_ended_within_the_look_ahead()
        {
            int room, owner, guest;
            using (BookedServer.Server booked = StartBooked(out room, out owner, out guest))
            {
                DateTime now = DateTime.Now;
                booked.Reserve(room, owner, "finita", now.AddHours(-2), now.AddHours(-1));
                booked.Reserve(room, owner, "in corso", now.AddMinutes(-5), now.AddMinutes(25));
                booked.Reserve(room, owner, "dopo", now.AddMinutes(90), now.AddMinutes(120));
                booked.Reserve(room, owner, "troppo avanti", now.AddHours(3), now.AddHours(4));
                booked.Reserve(room + 1, owner, "altra sala", now.AddMinutes(10), now.AddMinutes(20));

                msCalendarService service = new msCalendarService("sala", "segreta", booked.Address, TimeSpan.FromHours(2), 1000, "SALA BLU");
                List<msCalendar> calendars = service.GetCalendars(now);

                msCalendar calendar = Assert.Single(calendars);
                Assert.Equal("Sala Blu", calendar.CalendarName);
                Assert.Equal(new[] { "in corso", "dopo" }, calendar.Appointments.Select(a => a.Subject).ToArray());
                Assert.Equal("Luca Verdi", calendar.Appointments[0].Organizer.Name);
                Assert.Equal("luca.verdi@example.org", calendar.Appointments[0].Organizer.Address);

                // No look-ahead given: the rest of today.
                msCalendarService today = new msCalendarService("sala", "segreta", booked.Address, TimeSpan.Zero, 1000, "Sala Blu");
                DateTime morning = now.Date.AddHours(8);
                booked.Reserve(room, owner, "domani", now.Date.AddDays(1).AddHours(9), now.Date.AddDays(1).AddHours(10));
                booked.Reserve(room, owner, "stasera", now.Date.AddHours(20), now.Date.AddHours(21));
                Assert.Contains("stasera", today.GetCalendars(morning)[0].Appointments.Select(a => a.Subject));
                Assert.DoesNotContain("domani", today.GetCalendars(morning)[0].Appointments.Select(a => a.Subject));
            }
        }

        [Fact]
        public void BookedScheduler_refuses_a_wrong_password_and_signs_in_again_when_the_session_expires()
        {
            int room, owner, guest;
            using (BookedServer.Server booked = StartBooked(out room, out owner, out guest))
            {
                booked.Reserve(room, owner, "riunione", DateTime.Now.AddMinutes(5), DateTime.Now.AddMinutes(35));
                Assert.ThrowsAny<Exception>(() => new msCalendarService("sala", "sbagliata", booked.Address, TimeSpan.FromHours(1), 1000, "").GetCalendars(DateTime.Now));
                Assert.Equal(0, booked.SignIns);

                booked.SessionLength = TimeSpan.FromSeconds(2);
                msCalendarService service = new msCalendarService("sala", "segreta", booked.Address, TimeSpan.FromHours(1), 1000, "");
                Assert.Single(service.GetCalendars(DateTime.Now)[0].Appointments);
                System.Threading.Thread.Sleep(3000);
                Assert.Single(service.GetCalendars(DateTime.Now)[0].Appointments);
                Assert.Equal(2, booked.SignIns);
            }
        }

        [Fact]
        public void BookedScheduler_signs_in_and_changes_a_password_holding_quotes_backslashes_and_accents()
        {
            int room, owner, guest;
            using (BookedServer.Server booked = StartBooked(out room, out owner, out guest))
            {
                booked.AddUser("anna", "caffè", "Anna", "Bianchi", "anna.bianchi@example.org");
                Assert.True(new msBooked("anna", "caffè", booked.Address).Authenticate());

                msBooked client = new msBooked("sala", "segreta", booked.Address);
                Assert.True(client.Authenticate());
                client.UpdateUserPassword("la \"mia\" C:\\sala", owner);
                Assert.True(new msBooked("sala", "la \"mia\" C:\\sala", booked.Address).Authenticate());

                // a user the server does not hold: the refusal reaches the caller
                Assert.Throws<System.Net.WebException>(() => client.UpdateUserPassword("nuova", 99));
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using GarvoTix;
using Logic.Components.EVE;
using Newtonsoft.Json.Linq;
using syvelin;
using syvelin.Eden;
using Xunit;

namespace Logic.Tests
{
    [Collection("EVE")]
    public class EveTests
    {
        [Fact]
        public void EveBase_connects_downloads_the_project_and_mirrors_every_parameter()
        {
            using (EveStandIn eve = EveStandIn.Start())
            {
                eve.StartEveBase();
                Assert.True(eve.WaitReady(), "EVEComponentsDataReady did not fire");

                Assert.Equal(File.ReadAllText(Path.Combine(EveStandIn.TestDir, "project.json")), File.ReadAllText(EveStandIn.LocalProjectFile));
                Assert.Equal(eve.Server.Parameters.Count, eve.EveBase.subComponents.toList().Count);
                Assert.IsType<EVESwitch>(eve.Parameter(1));
                Assert.IsType<EVESwitchRelease>(eve.Parameter(2));
                Assert.IsType<EVESlider>(eve.Parameter(3));
                Assert.IsType<EVEColor>(eve.Parameter(4));
                Assert.IsType<EVEByte>(eve.Parameter(5));
                Assert.IsType<EVEShutter>(eve.Parameter(6));
                Assert.IsType<EVEThermo>(eve.Parameter(7));
                Assert.IsType<EVEThermoChronoWeek>(eve.Parameter(8));
                Assert.IsType<EVEHDScene>(eve.Parameter(9));
                Assert.IsType<EVEVRScene>(eve.Parameter(10));
                Assert.IsType<EVEAlert>(eve.Parameter(11));
                Assert.IsType<EVETuner>(eve.Parameter(12));
                Assert.IsType<EVEInfo>(eve.Parameter(14));
            }
        }

        [Fact]
        public void Values_set_on_the_server_reach_the_components_and_written_values_reach_the_server()
        {
            using (EveStandIn eve = EveStandIn.Start())
            {
                eve.StartEveBase();
                Assert.True(eve.WaitReady());

                eve.Set(1, "on");
                eve.Set(3, "0.25");
                eve.Set(14, "Buongiorno");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(1).getValueAsString() == "TRUE"), "switch");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(3).getValueAsDouble() == 25), "slider");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(14).getValueAsString() == "Buongiorno"), "info");

                ((EVESwitch)eve.Parameter(1)).updateValue(false, false);
                Assert.NotNull(eve.WaitWrite(1, v => v == "0"));
                ((EVEInfo)eve.Parameter(14)).updateValue("Buonasera");
                Assert.NotNull(eve.WaitWrite(14, v => v == "Buonasera"));
            }
        }

        [Fact]
        public void A_thermostat_parameter_update_keeps_the_scale_of_the_server_readings()
        {
            using (EveStandIn eve = EveStandIn.Start())
            {
                eve.StartEveBase();
                Assert.True(eve.WaitReady());

                // wait until the set reading has also come through the bus message
                EVEThermo thermo = (EVEThermo)eve.Parameter(7);
                eve.Set(7, "22.5");
                Assert.True(EveStandIn.WaitFor(() => Convert.ToDouble(thermo.lastChangeMessage.value) == 22.5 && thermo.getValueAsDouble() == 22.5));

                Frame reading = new Frame();
                reading.SetAsFloat(21.5f);
                thermo.parameterChanged(reading);
                Assert.Equal(21.5, thermo.getValueAsDouble());
                Assert.Equal(21.5, Convert.ToDouble(thermo.outputs[0].getValue()));
            }
        }

        [Fact]
        public void Slider_week_thermostat_and_alert_writes_keep_the_parameter_wire_type()
        {
            using (EveStandIn eve = EveStandIn.Start())
            {
                eve.StartEveBase();
                Assert.True(eve.WaitReady());

                ((EVESlider)eve.Parameter(3)).updateValue(75, false);
                EveServer.Written slider = eve.WaitWrite(3);
                Assert.NotNull(slider);
                Assert.Equal(EveServer.Scope.Response, slider.scope);   // not sent as physical
                Assert.Equal("0.75", slider.value);

                // The week read at connect (all 20.0) is already a byte[]: wait until the set week
                // has reached the component, also through its bus message, before writing the mode.
                eve.Set(8, "0 21 21.5");
                Func<object, bool> week21 = v => v is byte[] && BitConverter.ToSingle((byte[])v, 1) == 21f;
                Assert.True(EveStandIn.WaitFor(() => week21(eve.Parameter(8).lastChangeMessage.value) && week21(eve.Parameter(8).value)));
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(8).content == "0"));   // the mode, not the array's type name
                ((EVEThermoChronoWeek)eve.Parameter(8)).updateValue(1, false);
                Assert.NotNull(eve.WaitWrite(8, v => v.StartsWith("01 00 00 A8 41")));  // mode 1, then 21.0f
                Assert.Equal(EveServer.EValue.BinaryData, eve.Server.GetParameter(8).value.type);

                eve.Set(11, "0");
                Assert.True(EveStandIn.WaitFor(() => eve.Parameter(11).getValueAsString() == "0"));
                ((EVEAlert)eve.Parameter(11)).updateValue("TRUE", (Message)null);
                Assert.NotNull(eve.WaitWrite(11, v => v == "1"));
            }
        }

        [Fact]
        public void A_second_start_with_the_downloaded_project_builds_each_parameter_once_and_gets_ready()
        {
            using (EveStandIn eve = EveStandIn.Start())
            {
                eve.StartEveBase();
                Assert.True(eve.WaitReady());
            }
            // The project is now local: components come from it first and again from the server list.
            using (EveStandIn eve = EveStandIn.Start())
            {
                eve.StartEveBase(keepLocalProject: true);
                Assert.True(eve.WaitReady(), "EVEComponentsDataReady did not fire");
                Assert.Equal(eve.Server.Parameters.Count, eve.EveBase.subComponents.toList().Count);
                Assert.IsType<EVESwitch>(eve.Parameter(13));
            }
        }

        [Fact]
        public void A_listed_parameter_the_server_reports_not_ready_still_lets_the_components_get_ready()
        {
            JObject project = JObject.Parse(EveStandIn.DefaultProjectJson);
            project["Components"] = new JArray();
            using (EveStandIn eve = EveStandIn.Start(project.ToString()))
            {
                // Listed by the server but unknown to it, so its ready answer is "0".
                eve.Server.Parameters.Add(new EveServer.Parameter { id = 20, type = "switch", element = "ParameterSwitch" });
                eve.StartEveBase();
                Assert.True(eve.WaitReady(), "EVEComponentsDataReady did not fire");
            }
        }

        [Fact]
        public void Broadcast_getinfo_is_answered_through_the_server()
        {
            using (EveStandIn eve = EveStandIn.Start())
            {
                eve.StartEveBase();
                Assert.True(eve.WaitReady());

                eve.Server.Broadcast("42|app|getinfo|id=EVE Base");
                string answer = eve.Server.WaitBroadcast("42|logic|answerGetInfo|", 10000);
                Assert.NotNull(answer);
            }
        }

        [Fact]
        public void Client_sdk_finds_the_server_loads_the_scene_and_dispatches_values_both_ways()
        {
            JObject project = JObject.Parse(EveStandIn.DefaultProjectJson);
            ((JArray)project["Components"]).Add(JObject.Parse("{\"UId\": \"999999\", \"type\": \"shell\", \"name\": \"shell\", \"icons\": []}"));
            using (EveStandIn eve = EveStandIn.Start(project.ToString()))
            {
                eve.Server.StartDiscovery();
                EveSearch search = new EveSearch();
                string found = null;
                // On loopback the search's own question also comes back (no fields, type ""): only replies count.
                search.onFoundCallback = (sender, address, type, license, name) => { if (type != "") found = address + "|" + type + "|" + license; };
                search.Start();
                Assert.True(EveStandIn.WaitFor(() => found != null, 10000), "search");
                search.Stop();
                Assert.EndsWith("|EVE|" + eve.Server.LicenseID, found);

                TcpClientEveConnector connector = new TcpClientEveConnector();
                connector.QueryEveConnectionAddressAsync(EveStandIn.User, EveStandIn.Password, (ushort)eve.Port, new[] { "127.0.0.1" }, System.Net.Sockets.AddressFamily.InterNetwork, eve.Server.LicenseID);
                Assert.True(connector.WaitEveConnectionAddressResponse(10000));
                Assert.Equal("127.0.0.1:" + eve.Port, connector.eveConnectionResponse);
                connector.CancelEveConnectionAddressAsync();

                EveClient client = new EveClient();
                ManualResetEvent sceneReady = new ManualResetEvent(false);
                client.onSceneReadyCallback = sender => sceneReady.Set();
                try
                {
                    client.Start("127.0.0.1", (ushort)eve.Port, EveStandIn.User, EveStandIn.Password);
                    Assert.True(sceneReady.WaitOne(20000), "scene not loaded");
                    Assert.Equal("admin", client.scene.name);
                    // Logic frames reach the parser only for registered references, such as the shell's.
                    System.Collections.IDictionary references = (System.Collections.IDictionary)typeof(EdenLogic).GetField("m_mapParameters", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(client.logic);
                    Assert.True(references.Contains(999999u));
                    SceneGraph.Switch light = (SceneGraph.Switch)client.scene.components["1"][0];

                    eve.Set(1, "on");
                    Assert.True(EveStandIn.WaitFor(() => light.value == 1), "value from the server");

                    light.SetValue((byte)0);
                    client.DispatchNodeValue(light);
                    Assert.NotNull(eve.WaitWrite(1, v => v == "0"));
                }
                finally
                {
                    client.Stop();
                }
            }
        }

        [Fact]
        public void A_wrong_password_leaves_the_connection_failed()
        {
            using (EveStandIn eve = EveStandIn.Start())
            {
                TcpClient client = new TcpClient(TcpClient.EType.Command);
                ManualResetEvent done = new ManualResetEvent(false);
                client.onCompletedCallback += (sender, info) => done.Set();
                client.Start("127.0.0.1", (ushort)eve.Port, EveStandIn.User, "wrong");
                Assert.True(done.WaitOne(5000));
                Assert.Equal(TcpClient.EState.Failed, client.state);
                Assert.False(client.isReady);
                client.Stop();
            }
        }

        [Fact]
        public void Frame_keeps_small_values_in_the_header_and_big_values_after_it()
        {
            Frame small = new Frame();
            small.SetAsFloat(21.5f);
            Assert.True(small.isSmall);
            Assert.Equal(9u, small.bufferSize);
            Assert.Equal(21.5f, small.GetAsFloat());

            Frame big = new Frame();
            big.SetAsString("città");
            Assert.False(big.isSmall);
            Assert.Equal(7u, big.dataSize);                 // UTF-8 bytes + the trailing \0
            Assert.Equal(9u + 7u, big.bufferSize);
            Assert.Equal("città", big.GetAsObject());

            Frame d = new Frame();
            d.SetAsDouble(1.25);
            Assert.False(d.isSmall);
            Assert.Equal(1.25, d.GetAsDouble());
        }

        [Fact]
        public void Frame_id_is_20_bits_and_scope_type_and_id_share_the_header_nibbles()
        {
            Frame f = new Frame();
            f.SetAsUChar(7);
            f.SetFrameScope(EProtocolDataFrameScope.WriteVisual);
            f.SetParameterID(0xFFFFF);
            Assert.Equal(0xFFFFFu, f.parameterID);
            Assert.Equal(EValue.UChar, f.typeValue);
            Assert.Equal(EProtocolDataFrameScope.WriteVisual, f.scope);

            f.SetParameterID(0x1234567);                     // bits above 20 are dropped
            Assert.Equal(0x34567u, f.parameterID);
            Assert.Equal(EValue.UChar, f.typeValue);
            Assert.Equal((byte)7, f.GetAsUChar());
        }

        [Fact]
        public void Frame_header_with_a_wrong_checksum_is_refused()
        {
            Frame f = new Frame();
            f.SetAsUInt(0xA0B0C0);
            f.SetParameterID(1010025);
            byte[] header = (byte[])f.bufferPtr.Clone();
            Assert.True(f.hasValidChk);
            Assert.Equal(0, new Frame().SetFromHeader(header));

            header[5] ^= 0x10;
            Assert.Equal(2, new Frame().SetFromHeader(header));
        }

        [Fact]
        public void Connector_answers_not_found_when_the_address_list_has_an_empty_entry()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            TcpClientEveConnector connector = new TcpClientEveConnector();
            connector.QueryEveConnectionAddressAsync(EveStandIn.User, EveStandIn.Password, (ushort)port, new[] { "127.0.0.1", "" });
            Assert.True(connector.WaitEveConnectionAddressResponse(10000));
            Assert.Equal("0.0.0.0", connector.eveConnectionResponse);
            connector.CancelEveConnectionAddressAsync();
        }

        [Fact]
        public void Week_timer_event_mode_survives_a_save_and_reload()
        {
            SceneWeekTimer timer = new SceneWeekTimer("t", 1);
            timer.AddEvent(8, 0, 0, 0x1F, 10, "1");

            SceneWeekTimer reloaded = new SceneWeekTimer();
            reloaded.BuildFromJsonData(syvelinJson.Parse(timer.ToString()));
            Assert.Equal(10, reloaded.GetEventsByDaysMask(0).Single().mode);
        }

        [Fact]
        public void A_component_trigger_fires_only_on_a_value_that_meets_its_condition()
        {
            EVEParameter p = new EVEParameter { value = "20" };
            int fired = 0;
            new global::EVE.Actions.EVEComponentTrigger(p, global::EVE.Actions.Trigger.eCondition.GREATER, "25").EventDetected += (s, e) => fired++;
            p.sendChange("Change", p);
            Assert.Equal(0, fired);
            p.value = "30";
            p.sendChange("Change", p);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void Week_mode_stored_as_one_byte_reads_as_automatic()
        {
            // parameterChanged stores the mode as a single byte
            Assert.True(new EVEThermoChronoWeek { value = (byte)1 }.getAutomaticStatus());
        }

        [Fact]
        public void A_week_from_the_bus_exports_its_mode()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            System.Xml.XmlElement comp = doc.CreateElement("component");
            new EVEThermoChronoWeek { value = new byte[] { 1, 0, 0, 168, 65 } }.specific(doc, comp);
            Assert.Equal("1", comp.GetAttribute("value"));
        }

        [Fact]
        public void Thermometer_and_luminance_take_the_keyword_followed_only_by_the_number()
        {
            global::Logic.Components.Thermometer t = new global::Logic.Components.Thermometer();
            t.init(null);
            t.updateValue("TEMPERATURE 21", null, false);
            Assert.Equal((short)21, t.value);

            global::Logic.Components.Luminance l = new global::Logic.Components.Luminance();
            l.init(null);
            l.updateValue("LUMINANCE 300", null, false);
            Assert.Equal(700, l.value);
        }

        [Fact]
        public void A_project_text_without_a_scene_fails_to_parse()
        {
            Assert.Throws<syvelinException>(() => new SceneGraph().ParseFromJson("{}", ""));
            Assert.Throws<syvelinException>(() => new SceneGraph().ParseFromJson("{\"scene\":", ""));
        }

        [Fact]
        public void A_command_block_exports_its_command_as_info_and_reads_it_back()
        {
            global::Logic.Components.Command command = new global::Logic.Components.Command();
            command.init(new Toggle_Plugin.Toggle_Plugin());
            command.updateInfo("<c val=\"echo hi\"/>");
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            command.AddToXML(doc, doc.AppendChild(doc.CreateElement("Logic")));
            string info = doc.DocumentElement.FirstChild.Attributes["info"].Value;
            Assert.Equal("echo hi", info);

            // the editor sends the info back as the val of an element
            System.Xml.XmlElement sent = doc.CreateElement("c");
            sent.SetAttribute("val", info);
            global::Logic.Components.Command reloaded = new global::Logic.Components.Command();
            reloaded.init(new Toggle_Plugin.Toggle_Plugin());
            reloaded.updateInfo(sent.OuterXml);
            doc = new System.Xml.XmlDocument();
            reloaded.AddToXML(doc, doc.AppendChild(doc.CreateElement("Logic")));
            Assert.Equal("echo hi", doc.DocumentElement.FirstChild.Attributes["info"].Value);
        }

        [Fact]
        public void A_cloned_icon_gets_its_own_texture_transform()
        {
            SceneGraph.Icon icon = new SceneGraph.Icon();
            icon.canvasSize.w = icon.canvasSize.h = 256;
            icon.size.w = icon.size.h = 32;
            SceneGraph.Icon.ComputeTextureTransform(icon);

            SceneGraph.Icon clone = icon.Clone();
            clone.size.w = clone.size.h = 64;
            SceneGraph.Icon.ComputeTextureTransform(clone);
            Assert.Equal(0.125f, icon.textureTransform.size[0]);
            Assert.Equal(0.25f, clone.textureTransform.size[0]);
        }
    }
}

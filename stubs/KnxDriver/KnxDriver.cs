// Stand-in for the KNX driver process ("knx_x1") that owns the KNX bus and talks to 022 (xLogicKnx)
// over MQTT under /jalrovex/knx_x1/<UID>/. There is no bus here: the group values live in memory.
// start_knx/wr -> bus_connected/ev; knxconfig/wr -> the group list is kept; groups/rd -> one
// group/rs per configured group with a known value; group/wr -> value stored and echoed as
// group/<a-b-c>/ev. A device on the bus is simulated with BusEvent (or the "ev" input line).
// Run by hand: mono KnxDriver.exe BROKER PORT UID, then lines "ev 1/1/2 {\"state\":true}".
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace KnxDriver
{
    public class Driver
    {
        readonly string header;
        readonly MqttClient client;
        readonly object sync = new object();
        readonly Dictionary<string, JObject> config = new Dictionary<string, JObject>();
        readonly Dictionary<string, JToken> values = new Dictionary<string, JToken>();

        /// <summary>Every group/wr received, in order.</summary>
        public List<JObject> Writes { get; } = new List<JObject>();
        /// <summary>The groups of the last knxconfig/wr.</summary>
        public List<JObject> Groups { get { lock (sync) return new List<JObject>(config.Values); } }

        public Driver(string broker, int port, string uid)
        {
            header = "/jalrovex/knx_x1/" + uid;
            client = new MqttClient(broker, port, false, MqttSslProtocols.None, null, null);
            client.MqttMsgPublishReceived += Received;
        }

        public void Start()
        {
            client.Connect("knx_x1-" + Guid.NewGuid().ToString("N"), null, null);
            client.Subscribe(new[] { header + "/start_knx/wr", header + "/knxconfig/wr", header + "/groups/rd", header + "/group/wr" },
                new[] { MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE });
        }

        /// <summary>Sets a group's value on the (simulated) bus without telling anyone.</summary>
        public void SetGroupValue(string address, JToken value)
        {
            lock (sync) values[address] = value;
        }

        /// <summary>A device on the bus sent a value: stored and published as group/&lt;a-b-c&gt;/ev.</summary>
        public void BusEvent(string address, JToken value)
        {
            SetGroupValue(address, value);
            Publish("/group/" + address.Replace('/', '-') + "/ev", Group(address, value));
        }

        void Received(object sender, MqttMsgPublishEventArgs e)
        {
            string topic = e.Topic.Substring(header.Length);
            string payload = Encoding.UTF8.GetString(e.Message);
            switch (topic)
            {
                case "/start_knx/wr":
                    Publish("/bus_connected/ev", "");
                    break;
                case "/knxconfig/wr":
                    lock (sync)
                    {
                        config.Clear();
                        foreach (JObject g in (JArray)JObject.Parse(payload)["group"])
                            config[(string)g["address"]] = g;
                    }
                    break;
                case "/groups/rd":
                    List<JObject> answers = new List<JObject>();
                    lock (sync)
                    {
                        foreach (string address in config.Keys)
                            if (values.ContainsKey(address))
                                answers.Add(Group(address, values[address]));
                    }
                    foreach (JObject a in answers)
                        Publish("/group/rs", a);
                    break;
                case "/group/wr":
                    JObject w = JObject.Parse(payload);
                    lock (sync) Writes.Add(w);
                    BusEvent((string)w["address"], w["value"]);
                    break;
            }
        }

        JObject Group(string address, JToken value)
        {
            JObject dpt;
            lock (sync) config.TryGetValue(address, out dpt);
            return new JObject(new JProperty("address", address),
                new JProperty("datapoint", dpt != null ? (string)dpt["dpt_id"] : ""),
                new JProperty("value", value));
        }

        void Publish(string topic, object payload)
        {
            client.Publish(header + topic, Encoding.UTF8.GetBytes(payload is JObject ? ((JObject)payload).ToString(Newtonsoft.Json.Formatting.None) : (string)payload),
                MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);
        }

        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: KnxDriver BROKER PORT UID");
                return 1;
            }
            Driver d = new Driver(args[0], int.Parse(args[1]), args[2]);
            d.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Split(new[] { ' ' }, 3);
                if (parts.Length == 3 && parts[0] == "ev")
                    d.BusEvent(parts[1], JToken.Parse(parts[2]));
            }
            return 0;
        }
    }
}

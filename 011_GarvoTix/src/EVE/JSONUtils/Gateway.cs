/*
 * Holds one gateway's settings as a flat set of properties that Newtonsoft.Json fills from a
 * single JSON object, or writes back to one. Apart from a few top-level fields, each JSON key has
 * the form "group/setting". The JsonProperty attributes map those keys, which contain slashes or
 * hyphens that C# identifiers cannot hold, onto PascalCase properties. The class has no logic,
 * validation or shared state: every member is an auto-property, so one instance can carry values
 * for every group at once. Any key missing from the JSON leaves its property at the CLR default of
 * null, 0 or false.
 */
using Newtonsoft.Json;

namespace EVE.JSONUtils
{
    /// <summary>
    /// Instances are created through the implicit parameterless constructor and filled through the
    /// public setters. A new setting therefore needs only a property, plus a JsonProperty name when
    /// its key is not a valid identifier. When written out with default settings, Newtonsoft emits
    /// properties in declaration order and includes null strings as explicit nulls, so output key
    /// order follows this class.
    /// </summary>
    public class Gateway
    {
        /// <summary>
        /// With no JsonProperty here, the key is matched by property name. On read, Newtonsoft
        /// falls back to a case-insensitive match, so "UId", "uid" and "UID" all bind. On write it
        /// always emits "UId".
        /// </summary>
        public string UId { get; set; }
        /// <summary>
        /// The lower-case names on these top-level properties are used as-is for the JSON keys on
        /// write, so output reads "name", "protocol" and "enabled".
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// This is a free string. Nothing in the class compares it with the group prefixes below,
        /// so a value matching no group still deserializes.
        /// </summary>
        public string protocol { get; set; }
        /// <summary>
        /// A missing "enabled" key reads as false, so a gateway whose JSON omits it comes out
        /// disabled. A JSON null here throws during deserialization, because bool is not nullable.
        /// </summary>
        public bool enabled { get; set; }

        /// <summary>
        /// The slash in these keys is part of the key text, not nesting. The JSON stays flat, as
        /// {"knx/devicetype": ..., "knx/port": ...}, rather than {"knx": {...}}. The same holds for
        /// every group below.
        /// </summary>
        [JsonProperty("knx/devicetype")]
        public string KnxDevicetype { get; set; }

        [JsonProperty("knx/address")]
        public string KnxAddress { get; set; }

        /// <summary>
        /// The port is a string here, while most other groups use int. A JSON number such as 1234
        /// still binds, because Newtonsoft converts primitive tokens to a string target, but
        /// callers must parse it themselves.
        /// </summary>
        [JsonProperty("knx/port")]
        public string KnxPort { get; set; }

        /// <summary>
        /// Typed object, so the token is kept without conversion. A JSON integer arrives as a boxed
        /// long, a decimal as a double, a string as a string, and an object or array as a JObject
        /// or JArray. Callers must check the runtime type before using it.
        /// </summary>
        [JsonProperty("knx/readinterval")]
        public object KnxReadinterval { get; set; }

        [JsonProperty("knx/nat")]
        public bool KnxNat { get; set; }

        [JsonProperty("knx/X1_address")]
        public string KnxX1Address { get; set; }

        [JsonProperty("knx/X1_port")]
        public string KnxX1Port { get; set; }

        /// <summary>
        /// This read interval is an int, while the TCP one is a string and the base one an object,
        /// so the same JSON value binds differently across the three. A numeric string like "5"
        /// still parses into this int. An empty or non-numeric string, or a null, makes
        /// deserialization throw.
        /// </summary>
        [JsonProperty("knx/X1_readinterval")]
        public int KnxX1Readinterval { get; set; }

        [JsonProperty("knx/TCP_address")]
        public string KnxTCPAddress { get; set; }

        [JsonProperty("knx/TCP_port")]
        public string KnxTCPPort { get; set; }

        [JsonProperty("knx/TCP_readinterval")]
        public string KnxTCPReadinterval { get; set; }

        [JsonProperty("knx/SERIAL_address")]
        public string KnxSERIALAddress { get; set; }

        [JsonProperty("knx/SERIAL_port")]
        public string KnxSERIALPort { get; set; }

        [JsonProperty("knx/SERIAL_readinterval")]
        public int KnxSERIALReadinterval { get; set; }

        /// <summary>
        /// As with the other groups, address and port have separate keys and separate types.
        /// Nothing combines them into an endpoint or checks that an address is present before a
        /// port is used.
        /// </summary>
        [JsonProperty("eve/address")]
        public string EveAddress { get; set; }

        /// <summary>
        /// An absent int key yields 0, which cannot be told apart from an explicit 0 in the JSON.
        /// The same holds for every int property in the class.
        /// </summary>
        [JsonProperty("eve/port")]
        public int EvePort { get; set; }

        [JsonProperty("eve/login")]
        public string EveLogin { get; set; }

        [JsonProperty("eve/password")]
        public string EvePassword { get; set; }

        [JsonProperty("bticino/address")]
        public string BticinoAddress { get; set; }

        [JsonProperty("bticino/port")]
        public int BticinoPort { get; set; }

        [JsonProperty("bticino/readinterval")]
        public int BticinoReadinterval { get; set; }

        [JsonProperty("bticino/password")]
        public string BticinoPassword { get; set; }

        [JsonProperty("vivaldi/address")]
        public string VivaldiAddress { get; set; }

        [JsonProperty("vivaldi/port")]
        public int VivaldiPort { get; set; }

        /// <summary>
        /// The hyphen in this key is legal in JSON but not in an identifier, which is why the
        /// attribute is needed. Renaming the property is harmless, but changing the attribute
        /// string breaks binding of existing JSON.
        /// </summary>
        [JsonProperty("vivaldi/device-gid")]
        public int VivaldiDeviceGid { get; set; }

        [JsonProperty("vivaldigiovefree/address")]
        public string VivaldigiovefreeAddress { get; set; }

        [JsonProperty("vivaldigiovefree/port")]
        public int VivaldigiovefreePort { get; set; }

        [JsonProperty("vivaldigiovefree/readinterval")]
        public int VivaldigiovefreeReadinterval { get; set; }

        [JsonProperty("vivaldigiovefree/timeout")]
        public int VivaldigiovefreeTimeout { get; set; }

        [JsonProperty("vivaldigiovefree/timeoutcrcerror")]
        public int VivaldigiovefreeTimeoutcrcerror { get; set; }

        [JsonProperty("vivaldigiovefree/waitfailed")]
        public int VivaldigiovefreeWaitfailed { get; set; }

        [JsonProperty("vivaldigiovefree/retrytimes")]
        public int VivaldigiovefreeRetrytimes { get; set; }

        [JsonProperty("vivaldigiovefree/waitsuccess")]
        public int VivaldigiovefreeWaitsuccess { get; set; }

        [JsonProperty("vivaldigiovefree/checksumversion")]
        public int VivaldigiovefreeChecksumversion { get; set; }

        [JsonProperty("datagram/address")]
        public string DatagramAddress { get; set; }

        [JsonProperty("datagram/port")]
        public int DatagramPort { get; set; }

        [JsonProperty("tcp/address")]
        public string TcpAddress { get; set; }

        [JsonProperty("tcp/port")]
        public int TcpPort { get; set; }

        /// <summary>
        /// This group has two separate timeout ints, one for connecting and one general. They are
        /// read independently, and neither defaults to the other when absent.
        /// </summary>
        [JsonProperty("tcp/connection_timeout")]
        public int TcpConnectionTimeout { get; set; }

        [JsonProperty("tcp/timeout")]
        public int TcpTimeout { get; set; }

        [JsonProperty("http/address")]
        public string HttpAddress { get; set; }

        [JsonProperty("http/port")]
        public int HttpPort { get; set; }

        /// <summary>
        /// Declared as an int, so only JSON numbers, or strings holding digits, bind here.
        /// </summary>
        [JsonProperty("http/request")]
        public int HttpRequest { get; set; }

        [JsonProperty("http/timeout")]
        public int HttpTimeout { get; set; }

        /// <summary>
        /// The flag and the user and password strings are bound independently. A false flag does
        /// not clear or skip the credentials, which are still read and written back as given.
        /// </summary>
        [JsonProperty("http/authenticate")]
        public bool HttpAuthenticate { get; set; }

        [JsonProperty("http/user")]
        public string HttpUser { get; set; }

        [JsonProperty("http/password")]
        public string HttpPassword { get; set; }

        [JsonProperty("enocean/address")]
        public string EnoceanAddress { get; set; }

        [JsonProperty("enocean/port")]
        public int EnoceanPort { get; set; }

        [JsonProperty("enocean/readinterval")]
        public int EnoceanReadinterval { get; set; }

        [JsonProperty("enocean/timeout")]
        public int EnoceanTimeout { get; set; }

        [JsonProperty("enocean/timeoutcrcerror")]
        public int EnoceanTimeoutcrcerror { get; set; }

        [JsonProperty("enocean/waitfailed")]
        public int EnoceanWaitfailed { get; set; }

        [JsonProperty("enocean/waitsuccess")]
        public int EnoceanWaitsuccess { get; set; }

        [JsonProperty("zwave/address")]
        public string ZwaveAddress { get; set; }

        [JsonProperty("zwave/waitfailed")]
        public int ZwaveWaitfailed { get; set; }

        [JsonProperty("zwave/waitsuccess")]
        public int ZwaveWaitsuccess { get; set; }

        [JsonProperty("zigbee/address")]
        public string Zigbee_Address { get; set; }

        [JsonProperty("zigbee/stick")]
        public string Zigbee_Stick { get; set; }

        [JsonProperty("modbustcp/address")]
        public string ModbustcpAddress { get; set; }

        [JsonProperty("modbustcp/port")]
        public int ModbustcpPort { get; set; }

        [JsonProperty("modbustcp/connection_timeout")]
        public int ModbustcpConnectionTimeout { get; set; }

        [JsonProperty("modbustcp/readinterval")]
        public int ModbustcpReadinterval { get; set; }

        [JsonProperty("modbustcp/timeout")]
        public int ModbustcpTimeout { get; set; }

        [JsonProperty("modbustcp/timeoutcrcerror")]
        public int ModbustcpTimeoutcrcerror { get; set; }

        [JsonProperty("modbustcp/waitfailed")]
        public int ModbustcpWaitfailed { get; set; }

        [JsonProperty("modbustcp/waitsuccess")]
        public int ModbustcpWaitsuccess { get; set; }

        /// <summary>
        /// The byte-order value is kept as a raw int. Nothing here gives meaning to particular
        /// values, and it round-trips exactly as read.
        /// </summary>
        [JsonProperty("modbustcp/bytesorder")]
        public int ModbustcpBytesorder { get; set; }

        [JsonProperty("modbusrtutcp/devicetype")]
        public string ModbusrtutcpDevicetype { get; set; }

        /// <summary>
        /// This group carries a plain address plus separate _TCP and _SERIAL address keys. All
        /// three are independent strings, none derived from another or from the devicetype.
        /// </summary>
        [JsonProperty("modbusrtutcp/address")]
        public string ModbusrtutcpAddress { get; set; }

        [JsonProperty("modbusrtutcp/address_TCP")]
        public string ModbusrtutcpAddressTCP { get; set; }

        [JsonProperty("modbusrtutcp/address_SERIAL")]
        public string ModbusrtutcpAddressSERIAL { get; set; }

        [JsonProperty("modbusrtutcp/port")]
        public int ModbusrtutcpPort { get; set; }

        /// <summary>
        /// A JSON bool binds directly, and the strings "true" and "false" also convert. A JSON null
        /// throws, as for every bool and int here.
        /// </summary>
        [JsonProperty("modbusrtutcp/asciitransform")]
        public bool ModbusrtutcpAsciitransform { get; set; }

        [JsonProperty("modbusrtutcp/connection_timeout")]
        public int ModbusrtutcpConnectionTimeout { get; set; }

        [JsonProperty("modbusrtutcp/readinterval")]
        public int ModbusrtutcpReadinterval { get; set; }

        [JsonProperty("modbusrtutcp/timeout")]
        public int ModbusrtutcpTimeout { get; set; }

        [JsonProperty("modbusrtutcp/timeoutcrcerror")]
        public int ModbusrtutcpTimeoutcrcerror { get; set; }

        [JsonProperty("modbusrtutcp/waitfailed")]
        public int ModbusrtutcpWaitfailed { get; set; }

        [JsonProperty("modbusrtutcp/waitsuccess")]
        public int ModbusrtutcpWaitsuccess { get; set; }

        [JsonProperty("modbusrtutcp/bytesorder")]
        public int ModbusrtutcpBytesorder { get; set; }

        /// <summary>
        /// The remove-echo flag reads as false when absent, like every bool in the class.
        /// </summary>
        [JsonProperty("modbusrtutcp/removeecho")]
        public bool ModbusrtutcpRemoveecho { get; set; }

        /// <summary>
        /// These serial settings are typed object, while the flow-control sibling is an int. A
        /// numeric value comes back boxed as long, so casting straight to int with (int) throws
        /// InvalidCastException. Convert.ToInt32 handles long, double and numeric strings alike.
        /// </summary>
        [JsonProperty("modbusrtutcp/serial_speed")]
        public object ModbusrtutcpSerialSpeed { get; set; }

        [JsonProperty("modbusrtutcp/serial_bits")]
        public object ModbusrtutcpSerialBits { get; set; }

        [JsonProperty("modbusrtutcp/serial_parity")]
        public object ModbusrtutcpSerialParity { get; set; }

        [JsonProperty("modbusrtutcp/serial_stop_bits")]
        public object ModbusrtutcpSerialStopBits { get; set; }

        /// <summary>
        /// Flow control is an int, unlike the object-typed serial settings beside it, so a
        /// non-numeric token fails here but would bind to the others.
        /// </summary>
        [JsonProperty("modbusrtutcp/serial_flow_control")]
        public int ModbusrtutcpSerialFlowControl { get; set; }

        [JsonProperty("elmo/address")]
        public string ElmoAddress { get; set; }

        [JsonProperty("elmo/port")]
        public int ElmoPort { get; set; }

        [JsonProperty("elmo/uid")]
        public int ElmoUid { get; set; }

        /// <summary>
        /// The authentication flag and its user and password strings are separate properties.
        /// Setting the flag does not require the strings to be present, and an absent string stays
        /// null.
        /// </summary>
        [JsonProperty("elmo/authentication")]
        public bool ElmoAuthentication { get; set; }

        [JsonProperty("elmo/authentication_user")]
        public string ElmoAuthenticationUser { get; set; }

        [JsonProperty("elmo/authentication_password")]
        public string ElmoAuthenticationPassword { get; set; }

        [JsonProperty("elmo/readinterval")]
        public int ElmoReadinterval { get; set; }

        [JsonProperty("elmo/connection_timeout")]
        public int ElmoConnectionTimeout { get; set; }

        [JsonProperty("elmo/timeout")]
        public int ElmoTimeout { get; set; }

        [JsonProperty("elmo/timeoutcrcerror")]
        public int ElmoTimeoutcrcerror { get; set; }

        [JsonProperty("elmo/waitfailed")]
        public int ElmoWaitfailed { get; set; }

        /// <summary>
        /// The retry-if-fail value is an int, not a bool, so a JSON true or false here follows
        /// Newtonsoft's bool-to-int conversion rather than binding as a flag.
        /// </summary>
        [JsonProperty("elmo/retryiffail")]
        public int ElmoRetryiffail { get; set; }

        [JsonProperty("elmo/waitsuccess")]
        public int ElmoWaitsuccess { get; set; }

        [JsonProperty("tecnospa/address")]
        public string TecnospaAddress { get; set; }

        [JsonProperty("tecnospa/port")]
        public int TecnospaPort { get; set; }

        [JsonProperty("tecnospa/readinterval")]
        public int TecnospaReadinterval { get; set; }

        [JsonProperty("tecnospa/waitsuccess")]
        public int TecnospaWaitsuccess { get; set; }

        [JsonProperty("tecnospa/use_ac")]
        public bool TecnospaUseAc { get; set; }

        /// <summary>
        /// The file setting is a plain string path. Deserialization does not open or check the
        /// file, so a wrong path surfaces only where the value is used.
        /// </summary>
        [JsonProperty("tecnospa/white-list-file")]
        public string TecnospaWhiteListFile { get; set; }

        [JsonProperty("smartintego/address")]
        public string SmartintegoAddress { get; set; }

        [JsonProperty("smartintego/port")]
        public int SmartintegoPort { get; set; }

        [JsonProperty("smartintego/timeout")]
        public int SmartintegoTimeout { get; set; }

        [JsonProperty("smartintego/retrytimes")]
        public int SmartintegoRetrytimes { get; set; }

        [JsonProperty("smartintego/id")]
        public int SmartintegoId { get; set; }

        [JsonProperty("smartintego/use_ac")]
        public bool SmartintegoUseAc { get; set; }

        [JsonProperty("smartintego/white-list-file")]
        public string SmartintegoWhiteListFile { get; set; }

        [JsonProperty("syncmaster/address")]
        public string SyncmasterAddress { get; set; }

        [JsonProperty("syncmaster/port")]
        public int SyncmasterPort { get; set; }

        /// <summary>
        /// The start and end device IDs are stored independently. No ordering or range between them
        /// is enforced here, and an absent end ID reads as 0.
        /// </summary>
        [JsonProperty("syncmaster/deviceID")]
        public int SyncmasterDeviceID { get; set; }

        [JsonProperty("syncmaster/device_end_ID")]
        public int SyncmasterDeviceEndID { get; set; }

        [JsonProperty("syncmaster/readinterval")]
        public int SyncmasterReadinterval { get; set; }

        [JsonProperty("syncmaster/timeout")]
        public int SyncmasterTimeout { get; set; }

        [JsonProperty("ileviasimpleserial/address")]
        public string IleviasimpleserialAddress { get; set; }

        [JsonProperty("ileviasimpleserial/port")]
        public int IleviasimpleserialPort { get; set; }

        [JsonProperty("ileviasimpleserial/readinterval")]
        public int IleviasimpleserialReadinterval { get; set; }

        [JsonProperty("ileviasimpleserial/timeout")]
        public int IleviasimpleserialTimeout { get; set; }

        [JsonProperty("ileviasimpleserial/timeoutcrcerror")]
        public int IleviasimpleserialTimeoutcrcerror { get; set; }

        [JsonProperty("ileviasimpleserial/waitfailed")]
        public int IleviasimpleserialWaitfailed { get; set; }

        [JsonProperty("ileviasimpleserial/retryiffail")]
        public int IleviasimpleserialRetryiffail { get; set; }

        [JsonProperty("ileviasimpleserial/waitsuccess")]
        public int IleviasimpleserialWaitsuccess { get; set; }

        /// <summary>
        /// This group has no read-interval fallback shared with other groups. Each group's
        /// interval, timeout and wait values stand alone even when their names match another
        /// group's.
        /// </summary>
        [JsonProperty("ileviaudp/address")]
        public string IleviaudpAddress { get; set; }

        [JsonProperty("ileviaudp/port")]
        public int IleviaudpPort { get; set; }

        [JsonProperty("ileviaudp/readinterval")]
        public int IleviaudpReadinterval { get; set; }

        [JsonProperty("ileviaudp/timeout")]
        public int IleviaudpTimeout { get; set; }

        [JsonProperty("ileviaudp/waitfailed")]
        public int IleviaudpWaitfailed { get; set; }

        [JsonProperty("ileviaudp/retryiffail")]
        public int IleviaudpRetryiffail { get; set; }

        /// <summary>
        /// This group carries only address, port and timeout, so any other setting its user needs
        /// must come from elsewhere in the object.
        /// </summary>
        [JsonProperty("ileviadataserver/address")]
        public string IleviadataserverAddress { get; set; }

        [JsonProperty("ileviadataserver/port")]
        public int IleviadataserverPort { get; set; }

        [JsonProperty("ileviadataserver/timeout")]
        public int IleviadataserverTimeout { get; set; }

        [JsonProperty("serialraw/address")]
        public string SerialrawAddress { get; set; }

        /// <summary>
        /// These serial settings are ints, while the same-named settings in the modbusrtutcp and
        /// only groups are objects. The same JSON value therefore binds as an int here and as a
        /// boxed long there.
        /// </summary>
        [JsonProperty("serialraw/serial_speed")]
        public int SerialrawSerialSpeed { get; set; }

        [JsonProperty("serialraw/serial_bits")]
        public int SerialrawSerialBits { get; set; }

        [JsonProperty("serialraw/serial_parity")]
        public int SerialrawSerialParity { get; set; }

        [JsonProperty("serialraw/serial_stop_bits")]
        public int SerialrawSerialStopBits { get; set; }

        [JsonProperty("serialraw/serial_flow_control")]
        public int SerialrawSerialFlowControl { get; set; }

        [JsonProperty("routeros/address")]
        public string RouterosAddress { get; set; }

        [JsonProperty("routeros/port")]
        public int RouterosPort { get; set; }

        [JsonProperty("routeros/user")]
        public string RouterosUser { get; set; }

        [JsonProperty("routeros/password")]
        public string RouterosPassword { get; set; }

        [JsonProperty("routeros/timeout")]
        public int RouterosTimeout { get; set; }

        [JsonProperty("routeros/connection_timeout")]
        public int RouterosConnectionTimeout { get; set; }

        /// <summary>
        /// The key text "pre_v_6_43" binds to a bool, which is false when absent. The property name
        /// uses it as it stands.
        /// </summary>
        [JsonProperty("routeros/pre_v_6_43")]
        public bool RouterosPreV643 { get; set; }

        /// <summary>
        /// This group has no address or port, only a flag and a string, both read as-is.
        /// </summary>
        [JsonProperty("ileviaac/safe_access")]
        public bool IleviaacSafeAccess { get; set; }

        [JsonProperty("ileviaac/db")]
        public string IleviaacDb { get; set; }

        [JsonProperty("assaabloy/address")]
        public string AssaabloyAddress { get; set; }

        [JsonProperty("assaabloy/port")]
        public int AssaabloyPort { get; set; }

        [JsonProperty("assaabloy/use_ac")]
        public bool AssaabloyUseAc { get; set; }

        /// <summary>
        /// This group repeats the modbusrtutcp layout: devicetype, address, separate _TCP and
        /// _SERIAL addresses, object-typed serial settings and an int flow control. The same
        /// object-versus-int caveats therefore apply.
        /// </summary>
        [JsonProperty("only/devicetype")]
        public string OnlyDevicetype { get; set; }

        [JsonProperty("only/address_TCP")]
        public string OnlyAddressTCP { get; set; }

        [JsonProperty("only/address_SERIAL")]
        public string OnlyAddressSERIAL { get; set; }

        [JsonProperty("only/address")]
        public string OnlyAddress { get; set; }

        [JsonProperty("only/port")]
        public int OnlyPort { get; set; }

        /// <summary>
        /// Like the modbusrtutcp serial settings, these hold whatever token the JSON had. An
        /// integer here is a boxed long and needs conversion before use as an int.
        /// </summary>
        [JsonProperty("only/serial_speed")]
        public object OnlySerialSpeed { get; set; }

        [JsonProperty("only/serial_bits")]
        public object OnlySerialBits { get; set; }

        [JsonProperty("only/serial_parity")]
        public object OnlySerialParity { get; set; }

        [JsonProperty("only/serial_stop_bits")]
        public object OnlySerialStopBits { get; set; }

        [JsonProperty("only/serial_flow_control")]
        public int OnlySerialFlowControl { get; set; }

        [JsonProperty("only/connection_timeout")]
        public int OnlyConnectionTimeout { get; set; }

        [JsonProperty("only/readinterval")]
        public int OnlyReadinterval { get; set; }

        [JsonProperty("only/timeout")]
        public int OnlyTimeout { get; set; }

        [JsonProperty("only/timeoutcrcerror")]
        public int OnlyTimeoutcrcerror { get; set; }

        [JsonProperty("only/waitfailed")]
        public int OnlyWaitfailed { get; set; }

        [JsonProperty("only/retrytimes")]
        public int OnlyRetrytimes { get; set; }

        [JsonProperty("only/waitsuccess")]
        public int OnlyWaitsuccess { get; set; }

        /// <summary>
        /// The broker type and client ID are free strings, passed through without checking.
        /// </summary>
        [JsonProperty("mqtt-broker/type")]
        public string MqttBrokerType { get; set; }

        [JsonProperty("mqtt-broker/client_id")]
        public string MqttBrokerClientId { get; set; }

        [JsonProperty("mqtt-broker/address")]
        public string MqttBrokerAddress { get; set; }

        [JsonProperty("mqtt-broker/port")]
        public int MqttBrokerPort { get; set; }

        [JsonProperty("mqtt-broker/keep_alive")]
        public int MqttBrokerKeepAlive { get; set; }

        /// <summary>
        /// QoS is bound as any int. MQTT defines only levels 0, 1 and 2, but nothing here limits
        /// the value, and an absent key gives 0.
        /// </summary>
        [JsonProperty("mqtt-broker/qos")]
        public int MqttBrokerQos { get; set; }

        [JsonProperty("mqtt-broker/topic_prefix")]
        public string MqttBrokerTopicPrefix { get; set; }

        /// <summary>
        /// The flag and the user and password strings are bound independently. A false flag leaves
        /// any credentials in the JSON populated on the object.
        /// </summary>
        [JsonProperty("mqtt-broker/use_user_and_password")]
        public bool MqttBrokerUseUserAndPassword { get; set; }

        [JsonProperty("mqtt-broker/user")]
        public string MqttBrokerUser { get; set; }

        [JsonProperty("mqtt-broker/password")]
        public string MqttBrokerPassword { get; set; }

        /// <summary>
        /// The connection string and the separate address, port and db fields are all kept. Neither
        /// side is parsed from, or checked against, the other.
        /// </summary>
        [JsonProperty("influxdb/connection")]
        public string InfluxdbConnection { get; set; }

        [JsonProperty("influxdb/address")]
        public string InfluxdbAddress { get; set; }

        [JsonProperty("influxdb/port")]
        public int InfluxdbPort { get; set; }

        [JsonProperty("influxdb/db")]
        public string InfluxdbDb { get; set; }

        [JsonProperty("satel/address")]
        public string SatelAddress { get; set; }

        [JsonProperty("satel/port")]
        public int SatelPort { get; set; }

        [JsonProperty("satel/connection_timeout")]
        public int SatelConnectionTimeout { get; set; }

        [JsonProperty("satel/timeoutcrcerror")]
        public int SatelTimeoutcrcerror { get; set; }

        [JsonProperty("satel/timeout")]
        public int SatelTimeout { get; set; }

        [JsonProperty("satel/readinterval")]
        public int SatelReadinterval { get; set; }

        [JsonProperty("satel/waitfailed")]
        public int SatelWaitfailed { get; set; }

        [JsonProperty("satel/waitsuccess")]
        public int SatelWaitsuccess { get; set; }

        [JsonProperty("satel/retrytimes")]
        public int SatelRetrytimes { get; set; }

        /// <summary>
        /// The user code is a string, so leading zeros in a quoted value survive. A bare JSON
        /// number is converted to its decimal text, which drops them.
        /// </summary>
        [JsonProperty("satel/user_code")]
        public string SatelUserCode { get; set; }

        /// <summary>
        /// The prefix flag and the prefix string are independent. A true flag with no prefix key
        /// leaves the string null.
        /// </summary>
        [JsonProperty("satel/has_code_prefix")]
        public bool SatelHasCodePrefix { get; set; }

        [JsonProperty("satel/user_code_prefix")]
        public string SatelUserCodePrefix { get; set; }

        [JsonProperty("lutronra2s/address")]
        public string Lutronra2sAddress { get; set; }

        [JsonProperty("lutronra2s/port")]
        public int Lutronra2sPort { get; set; }

        [JsonProperty("lutronra2s/user")]
        public string Lutronra2sUser { get; set; }

        [JsonProperty("lutronra2s/password")]
        public string Lutronra2sPassword { get; set; }

        [JsonProperty("lutronra2s/readinterval")]
        public int Lutronra2sReadinterval { get; set; }

        [JsonProperty("osc/address")]
        public string OscAddress { get; set; }

        [JsonProperty("osc/port")]
        public int OscPort { get; set; }

        /// <summary>
        /// The repeat counts here and in the artnet group are ints that read as 0 when absent. No
        /// minimum is applied on read.
        /// </summary>
        [JsonProperty("osc/repeat")]
        public int OscRepeat { get; set; }

        [JsonProperty("artnet/address")]
        public string ArtnetAddress { get; set; }

        [JsonProperty("artnet/port")]
        public int ArtnetPort { get; set; }

        [JsonProperty("artnet/repeat")]
        public int ArtnetRepeat { get; set; }

        /// <summary>
        /// This key has no attribute and binds by name, case-insensitively on read. Because it is a
        /// string, a JSON object or array under "special" throws during deserialization rather than
        /// binding.
        /// </summary>
        public string special { get; set; }
    }
}

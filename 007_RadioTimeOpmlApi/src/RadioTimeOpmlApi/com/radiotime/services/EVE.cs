namespace RadioTimeOpmlApi.com.radiotime.services
{
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Xml.Serialization.XmlType(Namespace = "http://services.radiotime.com/radiotime/")]
    public enum TimeSelectionType
    {
        None,
        NextAvailable,
        BestAvailable,
        Fixed,
    }
    [System.Serializable]
    [System.CodeDom.Compiler.GeneratedCode("System.Xml", "4.6.1586.0")]
    [System.Xml.Serialization.XmlType(Namespace = "http://services.radiotime.com/radiotime/")]
    public enum TopicRange
    {
        All,
        Active,
        PastActive,
    }
    [System.CodeDom.Compiler.GeneratedCode("System.Web.Services", "4.6.1586.0")]
    public delegate void Tuner_TuneCompletedEventHandler(object sender, Tuner_TuneCompletedEventArgs e);
}

namespace fastJSON
{
    public delegate object Deserialize(string data);
    internal struct Getters
    {
        public string Name;
        public string lcName;
        public Reflection.GenericGetter Getter;
    }
    public delegate string Serialize(object data);
}

namespace msEiscp.Core
{
    /// <summary>
    /// This defines what an EISCP receiver must be able to do.
    /// </summary>
    public interface IReceiver : System.IDisposable
    {
        /// <summary>
        /// Send an ISCP message to a receiver.
        /// </summary>
        /// <param name="iscpMessage">The iscp message.</param>
        void Send(string iscpMessage);

        /// <summary>
        /// Recieve an ISCP message (just the ISCP body without the EISCP header.)
        /// </summary>
        /// <param name="timeout">Timeout in seconds.</param>
        byte[] Get(double timeout);

        /// <summary>
        /// This is a shortcut for sending a message then receiving the response.
        /// </summary>
        /// <param name="message">A terminated ISCP message.</param>
        /// <param name="timeout">Timeout in seconds.</param>
        byte[] Raw(string message, double timeout = 0.1);

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <value>The model.</value>
        string Model { get; }

        /// <summary>
        /// Gets the host.
        /// </summary>
        /// <value>The host.</value>
        System.Net.IPAddress Host { get; }

        /// <summary>
        /// Gets the port.
        /// </summary>
        /// <value>The port.</value>
        int Port { get; }
    }
}

/*
 * Defines the plugin contract that MEF exports for every implementing type through
 * InheritedExport, and a start, stop and update contract for widgets fed with string data.
 */
using GarvoTix.libs;
using System.ComponentModel.Composition;

using System.Timers;
using System.Xml.Serialization;



//Newtonsoft framework
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using SQLite;
using GarvoTix.libs.Charts;



namespace GarvoTix
{
    [InheritedExport(typeof(GarvoTix))]
    public interface GarvoTix
    {
        int Init();
        /// <summary>
        /// Setup returns a string and also hands back a ComponentList through its out parameter.
        /// </summary>
        string Setup(out ComponentList comp);
        int Execute();
        string GetXmlDescription();
    }

    public interface IRealTimerUpdatableWidget
    {
        void Stop();
        void Update(string data);
        void Start();
    }
}

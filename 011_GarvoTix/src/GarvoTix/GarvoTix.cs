using GarvoTix.libs;
using System.ComponentModel.Composition;

using System.Timers;
using System.Xml.Serialization;

#if JALROVEX3
using JalroVexSDK._3.Entities.Actions;
using JalroVexSDK._3.Entities.Alerts;
using JalroVexSDK._3.Entities.Alerts.AlertManagement;
using JalroVexSDK._3.Entities.Alerts.AlertManagement.Alert;
using JalroVexSDK._3.Entities.Common;
using JalroVexSDK._3.Entities.Common.Pac;
using JalroVexSDK._3.Entities.Components;
using JalroVexSDK._3.Entities.Devices;

using JalroVexSDK._3.Entities.Logics;
using JalroVexSDK._3.Entities.Logics.Definitions;
using JalroVexSDK._3.Entities.Misc;
using JalroVexSDK._3.Entities.Users;

using JalroVexSDK._3.Entities.Widgets;
using JalroVexSDK._3.Process.Internals;
using JalroVexSDK._3.Process.Standalone;
#else
using JalroVexSDK.Entities.Actions;
using JalroVexSDK.Entities.Alerts;
using JalroVexSDK.Entities.Alerts.AlertManagement;
using JalroVexSDK.Entities.Alerts.AlertManagement.Alert;
using JalroVexSDK.Entities.Common;
using JalroVexSDK.Entities.Common.Pac;
using JalroVexSDK.Entities.Components;
using JalroVexSDK.Entities.Devices;
using JalroVexSDK.Entities.JavaScriptsPlus;
using JalroVexSDK.Entities.Logics;
using JalroVexSDK.Entities.Misc;
using JalroVexSDK.Entities.Users;
using JalroVexSDK.Entities.Variables;
using JalroVexSDK.Entities.Widgets;
using JalroVexSDK.Process.Internals;
using JalroVexSDK.Process.Standalone;
#endif


//Newtonsoft framework
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using libs;
using SQLite;
using GarvoTix.libs.Charts;



namespace GarvoTix
{
    [InheritedExport(typeof(GarvoTix))]
    public interface GarvoTix
    {
        int Init();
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

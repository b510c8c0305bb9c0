/*
 * Holds a base-object reference and an empty configure method.
 */
using GarvoTix;
using MQTTPublish_Plugin;



namespace MQTTPublish
{
    public class widgetFunction
    {
        public MQTTPublish_Base baseObject;
        public void configure()
        {       

        }
      
    }
}

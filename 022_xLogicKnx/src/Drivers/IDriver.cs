/*
 * Abstract driver base that passes null to its base component and must accept bus channels through
 * AddBusChannel.
 */
using xknx.mediator;

namespace Drivers
{
    public abstract class IDriver : BaseComponent
    {
        protected IDriver() : base(null)
        {
        }
        public abstract void AddBusChannel(bus_channel.ibus_channel bus);
    }
}

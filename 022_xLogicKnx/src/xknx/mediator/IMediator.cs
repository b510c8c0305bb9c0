/*
 * Declares the single call through which a sender passes on a message.
 */
using bus_channel.Message;

namespace xknx.mediator
{
    public interface IMediator
    {
        void Notify(object sender, IMessage ev);
    }
}

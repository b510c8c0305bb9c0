/*
 * Numbers the kinds of message function, from configuration to start.
 */
namespace bus_channel.Message
{
    public enum MessageFunction : int
    {
        knxconfig = 0,
        group_write = 1,
        group_add = 2,
        groups_read = 3,
        knx_start = 4
    }
}

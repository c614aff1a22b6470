/*
 * A rider's state in a ride, stored in one byte.
 */
namespace MPCommon.Messages
{
    public enum RiderStatus : byte
    {
        Prepared,
        Running,
        Paused,
        Disconnected
    }
}

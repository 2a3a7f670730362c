/*
 * Channel states with explicit values (ready, busy or error); ready is zero and is the default.
 */
namespace SharpLib
{
    public enum EStateChannel
    {
        CHANNEL_STATE_READY = 0,
        CHANNEL_STATE_BUSY = 1,
        CHANNEL_STATE_ERROR = 2
    }
}

/*
 * Error codes for a channel: zero means no error, and the other values are fixed explicitly from
 * one to eight.
 */
namespace SharpLib
{
    public enum EErrorChannel
    {
        CODE_CHANNEL_ERR_NONE = 0,

	    CODE_CHANNEL_ERR_OPEN = 1,
	    CODE_CHANNEL_ERR_CLOSE = 2,
	    CODE_CHANNEL_ERR_ABORT = 3,

	    CODE_CHANNEL_ERR_PPP = 4,
	    CODE_CHANNEL_ERR_TCP = 5,

	    CODE_CHANNEL_ERR_PROTO = 6,
	    CODE_CHANNEL_ERR_TIME_OUT = 7,
	    CODE_CHANNEL_ERR_SEND = 8
    }
}

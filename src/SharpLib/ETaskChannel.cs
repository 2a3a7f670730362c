/*
 * Tasks a channel can carry out, numbered implicitly from zero, so CHANNEL_TASK_NONE is zero and
 * is the default value.
 */
namespace SharpLib
{
    public enum ETaskChannel
    {
        CHANNEL_TASK_NONE,

	    CHANNEL_TASK_OPEN_OUT,
	    CHANNEL_TASK_OPEN_IN,
	    CHANNEL_TASK_CLOSE,
	    CHANNEL_TASK_OPEN_PPP,
	    CHANNEL_TASK_CLOSE_PPP,
	    CHANNEL_TASK_OPEN_TCP,
	    CHANNEL_TASK_CLOSE_TCP,

	    CHANNEL_TASK_OPEN_PROTO,
	    CHANNEL_TASK_CLOSE_PROTO,
	    CHANNEL_TASK_SENDING,
	    CHANNEL_TASK_READING
    }
}

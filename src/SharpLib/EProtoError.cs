/*
 * Protocol error codes, with None fixed at zero for the no-error case.
 */
namespace SharpLib
{
    public enum EProtoError
    {
        None = 0,
	    Timeout = 1,
	    Send = 2,
    }
}

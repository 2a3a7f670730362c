/*
 * Outcome codes for a protocol operation; Unknow is zero and is therefore the default.
 */
namespace SharpLib
{
    public enum EProtoResult
    {
        Unknow = 0,
		Ok = 1,
		Timeout = 2,
		InternalError = 3,
    }
}

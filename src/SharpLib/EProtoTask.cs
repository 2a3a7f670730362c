/*
 * Protocol task in progress, numbered implicitly from zero, with None as the default.
 */
namespace SharpLib
{
    public enum EProtoTask
    {
        None,
		Opening,
		Closing,
		Sending,
    }
}

/*
 * Protocol states with explicit values; Closed is zero, so an unset field reads as Closed.
 */
namespace SharpLib
{
    public enum EProtoState
    {
        Closed = 0,
        Opened = 1,
        Listen = 2,
    }
}

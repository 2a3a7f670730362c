/*
 * Asynchronous task kinds numbered implicitly from zero, with None as the default value.
 */
namespace SharpLib
{
    public enum MsrvAsyncTask
    {
        None,
        Auth,
        Sync,
        Config,
        Wait
    }
}

/*
 * Contract for a module that exposes a settable execution state and a Poll method.
 */
namespace SharpLib
{
    public interface ICoreExecuteModule
    {
        CoreExecuteState ExecuteState { get; set; }
        void Poll();
    }
}

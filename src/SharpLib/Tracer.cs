namespace SharpLib
{
    /// <summary>
    /// Трассировка кода, который не является модулем: сообщения идут в System.Diagnostics.Trace.
    /// </summary>
    public static class Tracer
    {
        public static void TraceMod(DebugLevel level, string module, int index, string text)
        {
            ModuleTraceMessage message = new ModuleTraceMessage(level, module, index, text);

            System.Diagnostics.Trace.WriteLine(message.Format(true));
        }
    }
}

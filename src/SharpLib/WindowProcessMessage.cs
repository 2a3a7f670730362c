namespace SharpLib
{
    /// <summary>
    /// Строка журнала окна WindowProcess: вид, текст и пояснение.
    /// </summary>
    public class WindowProcessMessage
    {
        public WindowProcessMessageTyp Typ { get; private set; }
        public string Text { get; private set; }
        public string Desc { get; private set; }

        public WindowProcessMessage(WindowProcessMessageTyp typ, string text, string desc)
        {
            Typ = typ;
            Text = text;
            Desc = desc;
        }
    }
}

/*
 * Holds one trace message with its local creation time, captured in the constructor, and Format
 * renders it as time, bracketed module and index, and text.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Одно сообщение трассировки модуля.
    /// </summary>
    public class ModuleTraceMessage
    {
        private DateTime _time;
        private DebugLevel _level;
        private string _module;
        private int _index;
        private string _text;

        public DebugLevel Level
        {
            get { return _level; }
        }

        public ModuleTraceMessage(DebugLevel level, string module, int index, string text)
        {
            _time = DateTime.Now;
            _level = level;
            _module = module;
            _index = index;
            _text = text;
        }

        /// <summary>
        /// "12:30:05.120 [Msrv:3] текст"; с датой: "01.02.2026 12:30:05.120 [Msrv:3] текст".
        /// </summary>
        public string Format(bool withDate)
        {
            // With withDate true the time gets a day.month.year prefix; the fff part adds
            // milliseconds, so messages within one second are still told apart.
            string time = _time.ToString(withDate ? "dd.MM.yyyy HH:mm:ss.fff" : "HH:mm:ss.fff");

            return string.Format("{0} [{1}:{2}] {3}", time, _module, _index, _text);
        }
    }
}

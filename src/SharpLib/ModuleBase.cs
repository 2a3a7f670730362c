/*
 * Base for modules that report trace messages: a derived class calls TraceDebug, TraceInfo,
 * TraceWarn or TraceError, each passes its level to Trace, and Trace drops the message unless that
 * level's bit is set in ModDebug. Otherwise it builds a ModuleTraceMessage stamped with the
 * module's title and current index and hands it to the ModTraceListener subscribers. ModIndex and
 * ModDebug can be changed at any time and affect only later messages.
 */
namespace SharpLib
{
    /// <summary>
    /// Базовый модуль: тип, заголовок и номер для журнала, уровень отладки и слушатели трассировки.
    /// </summary>
    public class ModuleBase
    {
        #region Private fields

        private ModuleTyp _modTyp;
        private string _modTitle;
        private int _modIndex;
        private DebugLevel _modDebug;

        #endregion

        #region Public properties

        public ModuleTyp ModTyp
        {
            get { return _modTyp; }
        }

        public int ModIndex
        {
            get { return _modIndex; }
            set { _modIndex = value; }
        }

        /// <summary>
        /// Выводятся только сообщения уровней, включенных в маску (по умолчанию все).
        /// </summary>
        public DebugLevel ModDebug
        {
            get { return _modDebug; }
            set { _modDebug = value; }
        }

        #endregion

        #region Events

        public event ModuleTraceDelegate ModTraceListener;

        #endregion

        #region Constructors

        public ModuleBase(ModuleTyp typ, string title, int index = 0)
        {
            _modTyp = typ;
            _modTitle = title;
            _modIndex = index;
            _modDebug = DebugLevel.On;
        }

        #endregion

        #region Trace

        private void Trace(DebugLevel level, string text)
        {
            // A bitwise test: a mask without the level's bit gives zero and drops the message
            // before anything is allocated.
            if ((_modDebug & level) == 0) return;

            // The delegate is copied first so a subscriber removed on another thread between the
            // check and the call cannot leave it null.
            ModuleTraceDelegate listener = ModTraceListener;
            if (listener != null)
            {
                listener(new ModuleTraceMessage(level, _modTitle, _modIndex, text));
            }
        }

        protected void TraceDebug(string text)
        {
            Trace(DebugLevel.Debug, text);
        }

        protected void TraceInfo(string text)
        {
            Trace(DebugLevel.Info, text);
        }

        protected void TraceWarn(string text)
        {
            Trace(DebugLevel.Warn, text);
        }

        protected void TraceError(string text)
        {
            Trace(DebugLevel.Error, text);
        }

        #endregion
    }
}

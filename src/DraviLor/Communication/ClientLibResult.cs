namespace DraviLor.Communication
{
    /// <summary>
    /// Результат функций клиентской библиотеки сервера (fenlevel_*).
    /// </summary>
    public enum ClientLibResult
    {
        Ok = 0,
        Error = 1,
        InvalidHandle = 2,

        /// <summary>Очередь событий пуста (fenlevel_ReadEvent)</summary>
        QueueEmpty = 3
    }
}

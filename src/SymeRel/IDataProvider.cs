namespace SymeRel
{
    /// <summary>
    /// Данные главного окна для вкладок: адрес сервера, прибор эмулятора и журнал.
    /// </summary>
    public interface IDataProvider
    {
        string ServerAddr { get; }
        int ServerPort { get; }
        uint DeviceSerial { get; }
        int DeviceTyp { get; }

        void AddMessage(string text);
    }
}

/*
 * Defines an abstract device command. A subclass turns its parameters into request bytes through
 * OnFillSend and reads answer bytes through OnFillAnswer, while the base keeps address, command
 * code, result and data. FillSend stores the built bytes in Data. FillAnswer parses Data only once
 * Result is Ok, so the caller must put the answer bytes into Data and set Result in between.
 * GetText turns any MsrvCommandResult into a Russian message.
 */
namespace SharpLib
{
/// <summary>
/// Класс команды прибора
/// </summary>
public abstract class MsrvCommand
{
    /// <summary>
    /// Адрес прибора
    /// При обмене с прибором с когорым установлена TCP/IP связь =0
    /// При обмене с прибором с когорым установлена IrDa - связь =БИН(N:00110011) или =БИН(M:11001100)
    /// </summary>
    private int _addrRecord;

    /// <summary>
    /// Код команды
    /// </summary>
    private MsrvCommandCode _code;

    /// <summary>
    /// Результат выполнения команды (Actually)
    /// </summary>
    private MsrvCommandResult _result;

    /// <summary>
    /// Данные
    /// </summary>
    private byte[] _data;

    /// <summary>
    /// Addr, Code and Result match the address, command and result bytes of the command subpacket,
    /// as SendCommandReq writes them and TracePacket reads them.
    /// </summary>
    public int Addr
    {
        get { return _addrRecord; }
        set { _addrRecord = value; }
    }

    public MsrvCommandCode Code
    {
        get { return _code; }
        set { _code = value; }
    }

    public MsrvCommandResult Result
    {
        get { return _result; }
        set { _result = value; }
    }

    public byte[] Data
    {
        get { return _data; }
        set { _data = value; }
    }

    /// <summary>
    /// Builds the request payload; FillSend replaces Data with whatever this returns, null
    /// included.
    /// </summary>
    protected abstract byte[] OnFillSend();
    /// <summary>
    /// Receives Data itself, and is called only for a successful result.
    /// </summary>
    protected abstract void OnFillAnswer(byte[] data);

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="addr">Id device</param>
    /// <param name="cmdCode">код команды</param>
    public MsrvCommand(int addr, MsrvCommandCode cmdCode)
    {
        // Result starts as Unknow, so FillAnswer does nothing until the caller records the
        // device's answer.
        Addr = addr;
        Code = cmdCode;
        Result = MsrvCommandResult.Unknow;
        Data = null;
    }

    public void FillSend()
    {
        Data = OnFillSend();
    }

    /// <summary>
    /// Any result other than Ok, including Unknow and CmdExecute, leaves the answer unparsed and
    /// Data as it was.
    /// </summary>
    public void FillAnswer()
    {
        if (Result == MsrvCommandResult.Ok) OnFillAnswer(Data);
    }

    /// <summary>
    /// Maps each listed result to fixed text. A value outside the switch, such as one cast from an
    /// unexpected answer byte, gets the generic text for an undefined error.
    /// </summary>
    public static string GetText(MsrvCommandResult result)
    {
        string s;
        switch (result)
        {
            case MsrvCommandResult.Ok:
                s = "Операция успешна";
                break;
            case MsrvCommandResult.CmdUnknow:
                s = "Неизвестная команда";
                break;
            case MsrvCommandResult.DevNoAnswer:
                s = "Интерфейсное устройство не отвечает";
                break;
            case MsrvCommandResult.DevNotPresent:
                s = "Интерфейсное устройство не записано в конфигурации";
                break;
            case MsrvCommandResult.ReleNotPresent:
                s = "Реле не записано в конфигурации";
                break;
            case MsrvCommandResult.ReleWrongNum:
                s = "Номер реле вне допустимого диапазона";
                break;
            case MsrvCommandResult.ReleNotRemote:
                s = "Реле не сконфирурировано для удаленного управления";
                break;
            case MsrvCommandResult.CmdExecute:
                s = "Команда выполняется";
                break;
            case MsrvCommandResult.RazdelNotPresent:
                s = "Раздел не существует";
                break;
            case MsrvCommandResult.NotDiagnostic:
                s = "Прибор не в режиме диагностики";
                break;
            case MsrvCommandResult.DataLarger:
                s = "Данных в команде больше, чем требуется";
                break;
            case MsrvCommandResult.DataSmaller:
                s = "Данных в команде меньше, чем требуется";
                break;
            case MsrvCommandResult.DataWrong:
                s = "Неверный формат данных";
                break;
            case MsrvCommandResult.PumpAlreadyOn:
                s = "Насос уже включен";
                break;
            case MsrvCommandResult.PumpAlreadyOff:
                s = "Насос уже выключен";
                break;
            case MsrvCommandResult.PhaseNotPresent:
                s = "Отстутствует фаза";
                break;
            case MsrvCommandResult.PressureNotPresent:
                s = "Отстутствует давление";
                break;
            case MsrvCommandResult.NotSupport:
                s = "Команда не поддерживается";
                break;
            case MsrvCommandResult.DestAdrWrong:
                s = "Адрес назначения не совпадает с локальным адресом";
                break;
            case MsrvCommandResult.ChannelOpen:
                s = "Невозможно открыть канал";
                break;
            case MsrvCommandResult.ChannelClose:
                s = "Невозможно закрыть канал";
                break;
            case MsrvCommandResult.ChannelSend:
                s = "Невозможно передать данные в канал";
                break;
            case MsrvCommandResult.NetworkInit:
                s = "Ошибка инициализации сети";
                break;
            case MsrvCommandResult.InterfaceNotPresent:
                s = "Отсутствует интерфейс";
                break;
            case MsrvCommandResult.InterfaceIdWrong:
                s = "Неверный идентификатор интерфейса";
                break;
            case MsrvCommandResult.OperationNotSupport:
                s = "Операция не поддерживается";
                break;
            case MsrvCommandResult.HeapEof:
                s = "Нехватка динамической памяти";
                break;
            case MsrvCommandResult.BankTypWrong:
                s = "Неверный идентификатор банка";
                break;
            case MsrvCommandResult.UnknowParam:
                s = "Неизвестный параметр";
                break;
            case MsrvCommandResult.UnknowPowerNode:
                s = "Неизвестный режим энергопотребления";
                break;
            case MsrvCommandResult.Error:
                s = "Ошибка выполнения";
                break;
            case MsrvCommandResult.UnknowConfig:
                s = "Неизвестная конфигурация";
                break;
            case MsrvCommandResult.UnknowDiagOperation:
                s = "Неизвестная операция";
                break;
            case MsrvCommandResult.TypMemNotSupport:
                s = "Неподдерживаемый тип памяти";
                break;
            case MsrvCommandResult.IdWrong:
                s = "Неверный идентификатор";
                break;
            case MsrvCommandResult.DevBusy:
                s = "Устройство занято";
                break;
            case MsrvCommandResult.DevNoAnswerBoot:
                s = "Устройство не отвечает (для boot-загрузки)";
                break;
            case MsrvCommandResult.Unknow:
                s = "Результат выполнения команды неопределен";
                break;
            default:
                s = "Не определен текст ошибки";
                break;
        }
        return s;
    }
}
}

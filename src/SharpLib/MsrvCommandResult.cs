namespace SharpLib
{
  /// <summary>
  /// Result code returned by the controller for a command. Values count up from Ok = 0 with no
  /// gaps, so new members must be appended before Unknow, never inserted.
  /// </summary>
  public enum MsrvCommandResult
  {
    /// <summary>Все ОК</summary>
    Ok = 0,

    /// <summary>Неизвестная команда</summary>
    CmdUnknow,

    /// <summary>Устройство не отвечает</summary>
    DevNoAnswer,

    /// <summary>Устройство не детектируется</summary>
    DevNotPresent,
    
    /// <summary>Указанное реле не обнаружено</summary>
    ReleNotPresent,
    
    /// <summary>Прибор имеет меньше реле</summary>
    ReleWrongNum,
    
    /// <summary>Объект реле удаленного управления вообще не поддерживается</summary>
    ReleNotRemote,
    
    /// <summary>Запрошенная команда успешно выполнена</summary>
    CmdExecute,
    
    /// <summary>Запрошенный раздел вообще не поддерживается, то данная ошибка выдается</summary>
    RazdelNotPresent,
    
    /// <summary>В ответ - запрошенный режим не поддерживается, то данная ошибка выдается</summary>
    NotDiagnostic,
    
    /// <summary>Под запрошенные данные не хватает размера передаваемого пакета</summary>
    DataLarger,
    
    /// <summary>Под запрошенные данные не требуется столько много памяти</summary>
    DataSmaller,

    /// <summary>Данные, под которые не хватает размера передаваемого пакета</summary>
    DataWrong,

    /// <summary>Запрос на включение насоса, но насос и так уже включен</summary>
    PumpAlreadyOn,
    
    /// <summary>Запрос на выключение насоса, но насос и так уже выключен</summary>
    PumpAlreadyOff,
    
    /// <summary>В ответ - запрошенной фазы не существует</summary>
    PhaseNotPresent,
    
    /// <summary>В ответ - запрошенного датчика не существует</summary>
    PressureNotPresent,
    
    /// <summary>Не поддерживается запрошенная функция</summary>
    NotSupport,
    
    /// <summary>Неправильно задан адрес назначения</summary>
    DestAdrWrong,
    
    /// <summary>Не могу открыть канал</summary>
    ChannelOpen,
    
    /// <summary>Не могу закрыть канал</summary>
    ChannelClose,
    
    /// <summary>Ошибка передачи по этому каналу</summary>
    ChannelSend,
    
    /// <summary>Ошибка инициализации работы через радиоэфир</summary>
    NetworkInit,
    
    /// <summary>Запрошенный интерфейс не поддерживается конфигурацией прибора</summary>
    InterfaceNotPresent,
    
    /// <summary>Неправильно указан канал связи</summary>
    InterfaceIdWrong,
    
    /// <summary>Запрошенная операция не поддерживается</summary>
    OperationNotSupport,
    
    /// <summary>Достигнут предел памяти - отказ выделения памяти</summary>
    HeapEof,
    
    /// <summary>Данный тип банка не соответствует приемному банку</summary>
    BankTypWrong,
    
    /// <summary>Передан неизвестный параметр в команде</summary>
    UnknowParam,
    
    /// <summary>МРСВ запросили состояние несуществующего узла</summary>
    UnknowPowerNode,
    
    /// <summary>Ошибка выполнения команды из-за непредвиденной ошибки на МРСВ</summary>
    Error,
    
    /// <summary>Запрос неизвестной конфигурации</summary>
    UnknowConfig,
    
    /// <summary>Запрос выполнить неизвестную операцию диагностики</summary>
    UnknowDiagOperation,
    
    /// <summary>Данный тип памяти указан не должным образом - не соответствует также настройкам</summary>
    TypMemNotSupport,

    /// <summary>Неверен порядковый индекс при запросе данных</summary>
    IdWrong,

    /// <summary>Устройство занято обработкой предыдущей команды</summary>
    DevBusy,

    /// <summary>Устройство не перезагружается</summary>
    DevNoAnswerBoot,

    /// <summary>Ошибка выполнения команды</summary>
    Unknow = 0xFF
  }
}

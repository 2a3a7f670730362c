namespace SharpLib
{
  /// <summary>
  /// Command byte of the MSRV protocol. Values travel on the wire, so never renumber them.
  /// </summary>
  public enum MsrvCommandCode
  {
    /// <summary>неизвестная команда</summary>
    MSRV_UNKNOW = 0x00,

       // Базовые команды управления МРСВ
    
    /// <summary>запись формата шлейфа в память устройства</summary>
    MSRV_WRITE_SHLEIF = 0x01,

    /// <summary>считывание формата шлейфа из памяти устройства</summary>
    MSRV_READ_SHLEIF = 0x02,

    /// <summary>запись формата блока питания в память устройства</summary>
    MSRV_WRITE_POWER = 0x03,

    /// <summary>считывание формата блока питания из памяти устройства</summary>
    MSRV_READ_POWER = 0x04,

    /// <summary>запись формата клавиатуры в память устройства</summary>
    MSRV_WRITE_KEY = 0x05,

    /// <summary>считывание формата клавиатуры из памяти устройства</summary>
    MSRV_READ_KEY = 0x06,

    /// <summary>запись формата выхода в память устройства</summary>
    MSRV_WRITE_OUTPUT = 0x07,

    /// <summary>считывание формата выхода из памяти устройства</summary>
    MSRV_READ_OUTPUT = 0x08,

    /// <summary>запись формата датчика вскрытия в память устройства</summary>
    MSRV_WRITE_TAMPER = 0x09,

    /// <summary>считывание формата датчика вскрытия из памяти устройства</summary>
    MSRV_READ_TAMPER = 0x0A,

    /// <summary>запись формата режима охраны и типа сброса тревоги в память</summary>
    MSRV_WRITE_GUARD = 0x0B,

    /// <summary>считывание формата режима охраны и типа сброса тревоги из памяти</summary>
    MSRV_READ_GUARD = 0x0C,

    /// <summary>запись паролей доступа в память устройства</summary>
    MSRV_WRITE_PASS_STI = 0x0D,

    /// <summary>считывание параметров устройства</summary>
    MSRV_READ_DEVICE = 0x0E,

    /// <summary>запись формата модема в память устройства</summary>
    MSRV_WRITE_MI = 0x0F,

    /// <summary>считывание формата модема из памяти устройства</summary>
    MSRV_READ_MI = 0x10,

    /// <summary>запись параметров модуля данных</summary>
    MSRV_WRITE_DATA = 0x11,

    /// <summary>считывание паметров модуля данных</summary>
    MSRV_READ_DATA = 0x12,

    /// <summary>запись параметров модуля sms</summary>
    MSRV_WRITE_SMS = 0x13,

    /// <summary>считывание параметров модуля sms</summary>
    MSRV_READ_SMS = 0x14,

    /// <summary>запись параметров модуля тонового набора</summary>
    MSRV_WRITE_DTMF = 0x15,
    
    /// <summary>считывание параметров модуля тонового набора</summary>
    MSRV_READ_DTMF = 0x16,

    /// <summary>запись формата линии TTL в память</summary>
    MSRV_WRITE_TTL = 0x17,
    
    /// <summary>считывание формата линии TTL из памяти</summary>
    MSRV_READ_TTL = 0x18,

    /// <summary>запись формата интерфейса в память устройства</summary>
    MSRV_WRITE_STI = 0x19,
    
    /// <summary>считывание формата интерфейса из памяти устройства</summary>
    MSRV_READ_STI = 0x1A,

    /// <summary>запись формата линии интерфейса RS485 в память устройства</summary>
    MSRV_WRITE_RS485 = 0x1B,

    /// <summary>считывание формата линии интерфейса RS485 из памяти устройства</summary>
    MSRV_READ_RS485 = 0x1C,

    /// <summary>команда повторного взятия или снятия с охраны прибора</summary>
    MSRV_RETAKING_RAZ = 0x1D,

    /// <summary>команда подтверждения взятия или снятия с охраны</summary>
    MSRV_REFRESH_RAZ = 0x1E,

    /// <summary>команда перевода устройства в режим охраны</summary>
    MSRV_GUARD_ON = 0x1F,

    /// <summary>команда перевода устройства в режим снятия с охраны</summary>
    MSRV_GUARD_OFF = 0x20,

    /// <summary>
    /// Reset command for the fire condition; it pairs with the guard commands listed above.
    /// </summary>
    MSRV_FIRE_RESET = 0x21,

    /// <summary>
    /// Reset command for the alarm condition.
    /// </summary>
    MSRV_ALARM_RESET = 0x22,

    /// <summary>команда записи выхода реле</summary>
    MSRV_WRITE_RELE = 0x23,

    /// <summary>команда чтения состояния выхода реле</summary>
    MSRV_READ_RELE = 0x24,

    /// <summary>комнда записи параметров голоса</summary>
    MSRV_WRITE_VOICE = 0x25,
    
    /// <summary>команда чтения параметров голоса</summary>
    MSRV_READ_VOICE = 0x26,
    
    /// <summary>команда активизации выхода реле</summary>
    MSRV_RELE_ACTIVATION = 0x27,
    
    /// <summary>команда деактивизации выхода реле</summary>
    MSRV_RELE_DEACTIVATION = 0x28,
    
    /// <summary>команда имплуульной активизации выхода реле</summary>
    MSRV_RELE_PULSE = 0x29,

    /// <summary>команда чтения пароля доступа из памяти устройства</summary>
    MSRV_READ_PASS_STI = 0x2A,

    // Команды управления системой Сибирь

    /// <summary>запись формата линии входа из РПТ в память</summary>
    MSRV_WRITE_INPUT_SIBERIA = 0x2B,
    
    /// <summary>считывание формата линии входа из РПТ из памяти</summary>
    MSRV_READ_INPUT_SIBERIA = 0x2C,
    
    /// <summary>запись формата линии выхода на РПТ в память</summary>
    MSRV_WRITE_OUTPUT_SIBERIA = 0x2D,
    
    /// <summary>считывание формата линии выхода на РПТ из памяти</summary>
    MSRV_READ_OUTPUT_SIBERIA = 0x2E,
    
    /// <summary>запись формата режима работы прибора в память</summary>
    MSRV_WRITE_GUARD_SIBERIA = 0x2F,
    
    /// <summary>считывание формата режима работы прибора из памяти</summary>
    MSRV_READ_GUARD_SIBERIA = 0x30,
    
    /// <summary>запись формата вывода телеметрии в линии выхода на РПТ</summary>
    MSRV_WRITE_TELEMETRY_SIBERIA = 0x31,
    
    /// <summary>считывание формата вывода телеметрии в линии выхода на РПТ</summary>
    MSRV_READ_TELEMETRY_SIBERIA = 0x32,
    
    /// <summary>запись обобщенного формата Сибири в память</summary>
    MSRV_WRITE_TOTAL_SIBERIA = 0x33,
    
    /// <summary>считывание обобщенного формата Сибири из памяти</summary>
    MSRV_READ_TOTAL_SIBERIA = 0x34,
    
    /// <summary>запись формата Ethernet в память</summary>
    MSRV_WRITE_ETHERNET = 0x35,
    
    /// <summary>считывание формата Ethernet из памяти</summary>
    MSRV_READ_ETHERNET = 0x36,

    /// <summary>запись настроек линии USART в память</summary>
    MSRV_WRITE_USART_CFG = 0x37,

    /// <summary>считывание настроек линии USART из памяти</summary>
    MSRV_READ_USART_CFG = 0x38,

    /// <summary>команда записи временной конфигурации в  память</summary>
    MSRV_WRITE_TEMPORARY_CONNECT = 0x39,

    /// <summary>команда считывания временной конфигурации из памяти</summary>
    MSRV_READ_TEMPORARY_CONNECT = 0x3A,

    /// <summary>команда удаленного рестарта</summary>
    MSRV_REMOTE_RESTART = 0x3B,

    /// <summary>команда передачи данных через интерфейс</summary>
    MSRV_INTERFACE_SEND = 0x3C,
    
    /// <summary>команда открытия интерфейса</summary>
    MSRV_INTERFACE_OPEN = 0x3D,

    /// <summary>команда считывания данных из памяти модуля памяти</summary>
    MSRV_READ_MEM = 0x3E,

    /// <summary>установка адреса для результата работы модуля памяти</summary>
    MSRV_BANK_RECORD_READ_ADDR = 0x3F,
  
    /// <summary>чтение данных из модуля памяти</summary>
    MSRV_BANK_RECORD_READ_DATA = 0x40,

    /// <summary>очистка памяти модуля памяти</summary>
    MSRV_BANK_RECORD_ERASE = 0x41,

    /// <summary>
    /// Range 0x42 to 0x4E holds paired write and read commands, with writes on odd codes.
    /// </summary>
    MSRV_READ_STATE_POWER = 0x42,

    MSRV_CLOSE_TMP_CONNECT = 0x43,

    MSRV_GET_ANALOG_INPUT_VALUE = 0x44,

    MSRV_WRITE_CALIBR_TABLE = 0x45,

    MSRV_READ_CALIBR_TABLE = 0x46,

    MSRV_WRITE_TELEMETRY_EX_SIBERIA = 0x47,

    MSRV_READ_TELEMETRY_EX_SIBERIA = 0x48,
    
    MSRV_WRITE_RELE_PANEL = 0x49,
    
    MSRV_READ_RELE_PANEL = 0x4A,

    MSRV_WRITE_GPS_MOTION = 0x4B,

    MSRV_READ_GPS_MOTION = 0x4C,

    MSRV_WRITE_DVI = 0x4D,

    MSRV_READ_DVI = 0x4E,

    /// <summary>
    /// Code 0x4F is skipped; the numbering resumes at 0x50.
    /// </summary>
    MSRV_SERVICE = 0x50,

    MSRV_WRITE_MODEL_SMKU = 0x51,

    MSRV_READ_MODEL_SMKU = 0x52,

    /// <summary>
    /// These go through the temporary buffer: fill and read it with 0x55 and 0x56, move
    /// configuration with 0x53 and 0x54.
    /// </summary>
    MSRV_WRITE_CFG_FROM_TMP_BUF = 0x53,

    MSRV_READ_CFG_TO_TMP_BUF = 0x54,

    MSRV_WRITE_TMP_BUF = 0x55,

    MSRV_READ_TMP_BUF = 0x56,

    // Код команды записи КТС
    MSRV_WRITE_KTS = 0x57,

    // Код команды чтения КТС
    MSRV_READ_KTS = 0x58,

    /// <summary>
    /// Codes 0x5C to 0x5F are unused.
    /// </summary>
    MSRV_SET_POWER_MODE = 0x59,

    MSRV_TEST_CHANNEL = 0x5A,

    MSRV_INTERFACE_CLOSE = 0x5B,

    MSRV_RS485_PING = 0x60,

    MSRV_RS485_EVENT = 0x61,

    MSRV_RS485_WORK_MODE = 0x62,

    /// <summary>
    /// MSRV_RS485_WORK_SHL and MSRV_READ_STAT share the value 0x63. A switch cannot hold both as
    /// case labels, and converting 0x63 to a name gives only one of them.
    /// </summary>
    MSRV_RS485_WORK_SHL = 0x63,

    MSRV_READ_STAT = 0x63,

    /// <summary>
    /// Code 0x65 is unused.
    /// </summary>
    MSRV_BANK_WORK = 0x64,

    MSRV_EXEC_AT = 0x66,

    MSRV_WRITE_MEM = 0x67,

    MSRV_MANAGE_RIELTA = 0x68,

    MSRV_SEARCH_DS1820 = 0x69,

    MSRV_POWER_CHARGE_BAT = 0x6A,

    // Код команды дополнительных функций
    MSRV_EX_COMMAND = 0x7F,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_KEYS = 0x81,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_KEYS = 0x82,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_OUTPUTS = 0x83,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_OUTPUTS = 0x84,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_POWER = 0x85,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_POWER = 0x86,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_SHLS = 0x87,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_SHLS = 0x88,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_TAMPER = 0x89,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_TAMPER = 0x8A,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_RCD = 0x8B,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_RCD = 0x8C,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_PASS = 0x8D,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_PASS = 0x8E,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_STI = 0x8F,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_STI = 0x90,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_MI = 0x91,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_MI = 0x92,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_SMS = 0x93,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_SMS = 0x94,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_DATA = 0x95,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_DATA = 0x96,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_VOICE = 0x97,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_VOICE = 0x98,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_ETH = 0x99,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_ETH = 0x9A,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_TELECOM = 0x9B,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_TELECOM = 0x9C,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_DVN = 0x9D,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_DVN = 0x9E,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_CFG_LOG = 0x9F,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_CFG_LOG = 0xA0,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_TRANSIT = 0xA1,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_TRANSIT = 0xA2,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_USERS = 0xA3,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_USERS = 0xA4,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_STRINGS = 0xA5,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_STRINGS = 0xA6,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_SCHEDULES = 0xA7,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_SCHEDULES = 0xA8,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_DALLAS = 0xA9,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_DALLAS = 0xAA,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_TELEM = 0xAB,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_TELEM = 0xAC,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_NAVIGATE = 0xAD,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_NAVIGATE = 0xAE,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_INPUTS = 0xAF,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_INPUTS = 0xB0,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_PRESENCE = 0xB1,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_PRESENCE = 0xB2,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_SOFTWDT = 0xB3,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_SOFTWDT = 0xB4,

    // Команда записи объекта контроллера
    MSRV_CMD_WRITE_TRANSCODE_KEYS = 0xB5,

    // Команда чтения объекта контроллера
    MSRV_CMD_READ_TRANSCODE_KEYS = 0xB6,

    // Права доступа контроллера
    MSRV_CMD_WRITE_PARTITE = 0xB7,

    // Права доступа контроллера
    MSRV_CMD_READ_PARTITE = 0xB8,

    // Статистика работы срибра / антенны
    MSRV_CMD_WRITE_STATS = 0xB9,

    // Статистика работы срибра / антенны
    MSRV_CMD_READ_STATS = 0xBA,

    // Код команды записи калибровок контроллера
    MSRV_CMD_WRITE_CALIBR = 0xBB,

    // Код команды чтения калибровок контроллера
    MSRV_CMD_READ_CALIBR = 0xBC,

    // Код команды служебной информации
    MSRV_CMD_DIAG = 0xF0
  }
}

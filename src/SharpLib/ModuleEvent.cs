namespace SharpLib
{
	/// <summary>
	/// Event codes grouped by hundreds: 100s for channels, 200s for the device manager.
	/// </summary>
	public enum ModuleEvent
	{
		/// <summary>
		/// The Base members only mark where a group starts, not a real event.
		/// </summary>
		None = 0,

    // Группа событий от модулей каналов
		ChannelBase = 100,

    /// <summary>Упешное открытие канала</summary>
    ChannelOpened = 101,

    /// <summary>Успешное закрытие канала</summary>
    ChannelClosed = 102,

    /// <summary>Ошибка при работе с текущим каналом</summary>
    ChannelError = 103,

	  // Группа событий от менеджера устройств
		MirevelDeviceBase = 200,

    /// <summary>Успешное опознвание и подключение по usb устройства аппаратуры "Сириус"</summary>
    MirevelUsbConnect = 201,

    /// <summary>Произошло отключение usb устройства аппаратуры "Сириус"</summary>
    MirevelUsbDisconnect = 202
	}
}

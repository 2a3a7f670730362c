/*
 * Pairs a module error code with a message. The one-argument constructor picks a fixed Russian
 * text for each listed code and throws for any code it has no text for, so a new ModuleErrorCode
 * member needs its own case there.
 */
using System;
using System.Threading;
using Microsoft.Win32;

namespace SharpLib
{
	public class ModuleError
	{
		private ModuleErrorCode _code;
		private string _message;

		public ModuleErrorCode Code
		{
			get { return _code; }
		}

		public string Message
		{
			get { return _message; }
		}

		/// <summary>
		/// Stores the given message as is, whatever the code.
		/// </summary>
		public ModuleError(ModuleErrorCode code, string message)
		{
			_code = code;
			_message = message;
		}

		public ModuleError(ModuleErrorCode code)
		{
			_code = code;
			// None maps to an empty message, and any code missing from these cases throws a
			// generic Exception instead of getting a default text.
			switch (code)
			{
				case ModuleErrorCode.None:							_message = ""; break;
				case ModuleErrorCode.Exception: 					_message = "Исключение"; break;
				case ModuleErrorCode.AccessDenied: 					_message = "Доступ запрещен"; break;
				case ModuleErrorCode.WrongParam: 					_message = "Неверные параметры"; break;
				case ModuleErrorCode.WrongPortName: 				_message = "Неверное имя порта"; break;
				case ModuleErrorCode.NotOpened:						_message = "Не открыт"; break;
				case ModuleErrorCode.AlreadyOpen:					_message = "Уже открыт"; break;
				case ModuleErrorCode.PortNotPresent: 				_message = "Порт не существует"; break;
				case ModuleErrorCode.SendToClosed:					_message = "Передача данных в закрытый порт"; break;
				case ModuleErrorCode.BufferIsNull:					_message = "Буфер равен null"; break;
				case ModuleErrorCode.Timeout:						_message = "Время выполнения операции истекло"; break;
				case ModuleErrorCode.Interrupted:					_message = "Операция отменена"; break;
				default: throw new Exception("Не определен текст ошибки");
			}
		}
	}

}

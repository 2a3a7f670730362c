/*
 * Event data carrying a module event kind and a message; the shorter constructors chain down,
 * defaulting to ModuleEvent.None and an empty message.
 */
using System;

namespace SharpLib
{
	public class ModuleEventArgs : EventArgs
	{
		public ModuleEventArgs() : this("")
		{
		}

		public ModuleEventArgs(string message)
			: this(ModuleEvent.None, message)
		{
		}

		public ModuleEventArgs(ModuleEvent e, string message)
		{
			Event = e;
			Message = message;
		}

		public ModuleEvent Event
		{
			get;
			set;
		}

		public string Message
		{
			get;
			set;
		}

	}

}

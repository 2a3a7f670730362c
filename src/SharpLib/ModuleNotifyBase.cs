/*
 * Base class that lets derived classes raise PropertyChanged for a named property; nothing is
 * raised when no handler is attached.
 */
using Microsoft.Win32;
using System.ComponentModel;

namespace SharpLib
{
	public class ModuleNotifyBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if(PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

}

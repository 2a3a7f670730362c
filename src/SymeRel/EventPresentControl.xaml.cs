/*
 * Shows one event record as text in a set of labels and flags the fields that changed since the
 * previous record. UpdateData turns each numeric field into a byte buffer, little-endian for
 * multi-byte values. It passes each buffer to UpdateLabel, which renders the bytes with ToAsciiEx
 * and compares the result with the label's current text.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using SharpLib;


namespace SymeRel
{
  public partial class EventPresentControl
  {
    public EventPresentControl()
    {
      InitializeComponent();
    }


    private void UpdateLabel( Label label, byte[] data )
    {
      string str;

      // Null or empty data becomes an empty string, so an absent payload clears the label.
      if ( data == null || data.Length == 0 )
        str = "";
      else
        str = data.ToAsciiEx( " " );

      // Red marks a value that differs from the previous call; an identical value resets the label
      // to black.
      if ( label.Content as string != str )
      {
        label.Content = str;
        label.Foreground = Brushes.Red;
      }
      else
      {
        label.Foreground = Brushes.Black;
      }
    }


    public void UpdateData( uint stiSerial, byte razdel, ushort thtl, uint devSerial, byte adr, byte typ, ushort code, byte dataTyp, byte len, byte[] data )
    {
      UpdateLabel( PART_labelStiSerial, stiSerial.ToBufferEx( Endianess.Little ) );
      UpdateLabel( PART_labelStiRazdel, razdel.ToBufferEx() );
      UpdateLabel( PART_labelStiTHTL, thtl.ToBufferEx( Endianess.Little ) );

      UpdateLabel( PART_labelDeviceSerial, devSerial.ToBufferEx( Endianess.Little ) );
      UpdateLabel( PART_labelDeviceAdr, adr.ToBufferEx() );
      UpdateLabel( PART_labelDeviceTyp, typ.ToBufferEx() );

      UpdateLabel( PART_labelEventCode, code.ToBufferEx( Endianess.Little ) );
      UpdateLabel( PART_labelEventDataTyp, dataTyp.ToBufferEx() );
      UpdateLabel( PART_labelEventLen, len.ToBufferEx() );
      UpdateLabel( PART_labelEventData, data );
    }
  }
}

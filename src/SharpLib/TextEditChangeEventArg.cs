/*
 * Routed event arguments that carry the edited text along with the routed event being raised.
 */
using System.Windows;

namespace SharpLib
{
    public class TextEditChangeEventArg : RoutedEventArgs
    {
        public string Text
        {
            get;
            set;
        }

        public TextEditChangeEventArg(RoutedEvent id, string text) : base(id)
        {
            this.Text = text;
        }
    }
}

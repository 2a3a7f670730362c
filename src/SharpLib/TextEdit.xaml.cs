/*
 * Wraps a text box and a password box behind one Text property. Filter is a dependency property
 * that defaults to Text and decides which box the getter reads; setting Text writes the same value
 * into both boxes.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Поле ввода текста; с фильтром Password символы скрыты.
    /// </summary>
    public partial class TextEdit : UserControl
    {
        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter", typeof(TextEditFilter), typeof(TextEdit), new PropertyMetadata(TextEditFilter.Text));

        public TextEditFilter Filter
        {
            get { return (TextEditFilter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public string Text
        {
            get { return (Filter == TextEditFilter.Password) ? PART_passwordBox.Password : PART_textBox.Text; }
            set
            {
                // Both boxes get the value, so switching Filter afterwards still returns what was
                // set.
                PART_textBox.Text = value;
                PART_passwordBox.Password = value;
            }
        }

        public TextEdit()
        {
            InitializeComponent();
        }
    }
}

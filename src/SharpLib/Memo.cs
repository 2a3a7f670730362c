/*
 * Log lines reach the list box through Add, which AddLine and AddLineRed call with a black or red
 * brush.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace SharpLib
{
    /// <summary>
    /// Журнал: строки добавляются из любого потока, список прокручивается к последней.
    /// </summary>
    public class Memo : ListBox
    {
        private void Add(string text, Brush brush)
        {
            // BeginInvoke queues the work on the control's UI thread and returns at once, so lines
            // keep call order but appear later.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TextBlock line = new TextBlock();
                line.Text = text;
                line.Foreground = brush;

                Items.Add(line);
                ScrollIntoView(line);
            }));
        }

        public void AddLine(string text)
        {
            Add(text, Brushes.Black);
        }

        public void AddLineRed(string text)
        {
            Add(text, Brushes.Red);
        }
    }
}

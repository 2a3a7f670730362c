/*
 * Builds, in code, a right-aligned row of two buttons: OK raises OkClick with this control as
 * sender, while Отмена closes the hosting window itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
    /// <summary>
    /// Кнопки OK и "Отмена" диалога: OK вызывает OkClick, "Отмена" закрывает окно.
    /// </summary>
    public class OkCancelControl : UserControl
    {
        public event RoutedEventHandler OkClick;

        public OkCancelControl()
        {
            Button ok = new Button();
            ok.Content = "OK";
            // IsDefault makes Enter press OK, and IsCancel on the other button makes Escape press
            // Отмена.
            ok.IsDefault = true;
            ok.Width = 80;
            ok.Margin = new Thickness(4);
            ok.Click += (sender, e) => { if (OkClick != null) OkClick(this, e); };

            Button cancel = new Button();
            cancel.Content = "Отмена";
            cancel.IsCancel = true;
            cancel.Width = 80;
            cancel.Margin = new Thickness(4);
            // GetWindow gives null when the control is not inside a window, so the control must
            // sit in one before Отмена is clicked.
            cancel.Click += (sender, e) => Window.GetWindow(this).Close();

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.HorizontalAlignment = HorizontalAlignment.Right;
            panel.Children.Add(ok);
            panel.Children.Add(cancel);

            Content = panel;
        }
    }
}

/*
 * Shows a small progress window while the UI thread itself does long work. Show builds the window
 * and keeps it and its controls in static fields, so only one such window exists at a time. Show
 * must come before setting Text, Curr or Percent, and Hide closes the window. Each setter updates
 * a control and then calls DoEvents, so the change is drawn before the work goes on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SharpLib
{
    /// <summary>
    /// Окно ожидания длительной операции, которую выполняет поток окон: текст этапа и процент.
    /// Каждое изменение сразу перерисовывает окно.
    /// </summary>
    public static class WindowWait
    {
        private static Window _window;
        private static TextBlock _text;
        private static WaitIndicator _indicator;
        private static int _max;

        public static string Text
        {
            set
            {
                _text.Text = value;
                DoEvents();
            }
        }

        public static int Max
        {
            set { _max = value; }
        }

        public static int Curr
        {
            // Set Max first. With Max 200 and Curr 50 the percent is 50 * 100 / 200 = 25; Max 0
            // gives -1, which hides the percent.
            set { Percent = (_max > 0) ? value * 100 / _max : -1; }
        }

        /// <summary>
        /// -1 - процент не показывается.
        /// </summary>
        public static int Percent
        {
            set
            {
                _indicator.Percent = value;
                DoEvents();
            }
        }

        public static void Show(string text)
        {
            _text = new TextBlock();
            _text.Text = text;
            _text.Margin = new Thickness(0, 0, 0, 8);

            _indicator = new WaitIndicator();
            _indicator.Width = 300;

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(12);
            panel.Children.Add(_text);
            panel.Children.Add(_indicator);

            _window = new Window();
            _window.Title = "MS Bench";
            _window.Content = panel;
            _window.SizeToContent = SizeToContent.WidthAndHeight;
            _window.ResizeMode = ResizeMode.NoResize;
            _window.WindowStyle = WindowStyle.ToolWindow;
            _window.Owner = Program.CurrentWindow;
            _window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _window.Show();

            DoEvents();
        }

        public static void Hide()
        {
            _window.Close();
            _window = null;
        }

        private static void DoEvents()
        {
            // Invoking an empty action at Background priority returns only after the dispatcher
            // has run all pending work of higher priority, including layout and rendering.
            _window.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }
    }
}

/*
 * Runs a caller-supplied job on a background thread while a modal log window shows its progress.
 * ShowModal stores the job and blocks in ShowDialog. When the window loads, OnLoaded starts the
 * thread and passes the window itself, so the job can call AddInfo, AddBlank, AddError or
 * AddMessage. Those methods post each line to the window's dispatcher, so the worker thread can
 * call them. The Close button stays disabled, and the Closing handler cancels any close, until the
 * job returns or throws.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SharpLib
{
    /// <summary>
    /// Модальное окно журнала длительной операции: обработчик выполняется в отдельном потоке и
    /// добавляет сообщения; закрыть окно можно после его завершения.
    /// </summary>
    public class WindowProcess : Window
    {
        private ListBox _list;
        private Button _buttonClose;
        private Action<WindowProcess> _callback;

        public WindowProcess()
        {
            _list = new ListBox();
            _list.Height = 300;

            _buttonClose = new Button();
            _buttonClose.Content = "Закрыть";
            _buttonClose.Width = 80;
            _buttonClose.Margin = new Thickness(4);
            _buttonClose.HorizontalAlignment = HorizontalAlignment.Right;
            _buttonClose.IsEnabled = false;
            _buttonClose.Click += (sender, e) => Close();

            DockPanel panel = new DockPanel();
            panel.Margin = new Thickness(8);
            DockPanel.SetDock(_buttonClose, Dock.Bottom);
            panel.Children.Add(_buttonClose);
            panel.Children.Add(_list);

            Title = "MS Bench";
            Width = 600;
            SizeToContent = SizeToContent.Height;
            Content = panel;
            Owner = Program.CurrentWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Loaded += OnLoaded;
            // Пока идет работа, окно не закрывается.
            Closing += (sender, e) => e.Cancel = !_buttonClose.IsEnabled;
        }

        /// <summary>
        /// Показать окно и выполнить callback; возврат после закрытия окна.
        /// </summary>
        public void ShowModal(Action<WindowProcess> callback)
        {
            _callback = callback;
            ShowDialog();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    // An exception from the job is caught and shown as a red error line, so the
                    // thread still goes on to enable the button.
                    _callback(this);
                }
                catch (Exception ex)
                {
                    AddError(ex.Message);
                }
                // Enabling the button is posted after all of the job's messages, so it runs behind
                // them in the dispatcher queue.
                Dispatcher.BeginInvoke(new Action(() => _buttonClose.IsEnabled = true));
            });
            // A background thread does not keep the process alive if the application exits while
            // the job is still running.
            thread.IsBackground = true;
            thread.Start();
        }

        public void AddMessage(WindowProcessMessage message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TextBlock line = new TextBlock();
                // When IsValid accepts the description, it is appended after a dash: text "Copy"
                // with description "3 files" gives "Copy - 3 files".
                line.Text = message.Desc.IsValid() ? message.Text + " - " + message.Desc : message.Text;
                // Info lines are bold and Error lines are red; Blank keeps the default look.
                switch (message.Typ)
                {
                    case WindowProcessMessageTyp.Info: line.FontWeight = FontWeights.Bold; break;
                    case WindowProcessMessageTyp.Error: line.Foreground = Brushes.Red; break;
                }

                _list.Items.Add(line);
                // Scrolling to each new line keeps the latest message in view.
                _list.ScrollIntoView(line);
            }));
        }

        public void AddInfo(string text)
        {
            AddMessage(new WindowProcessMessage(WindowProcessMessageTyp.Info, text, ""));
        }

        public void AddBlank(string text)
        {
            AddMessage(new WindowProcessMessage(WindowProcessMessageTyp.Blank, text, ""));
        }

        public void AddError(string text)
        {
            AddMessage(new WindowProcessMessage(WindowProcessMessageTyp.Error, text, ""));
        }
    }
}

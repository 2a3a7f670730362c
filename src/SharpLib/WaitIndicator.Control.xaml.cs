/*
 * A user control exposing a Percent property and four bubbling routed events. Start, Stop, Pause
 * and Resume only raise the matching event with this control as source; any animation or state
 * change has to come from handlers or triggers listening for it. WaitIndicatorPercentConverter
 * turns Percent into label text, treating the default of -1 as no value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System;

namespace SharpLib
{
    public partial class WaitIndicator : UserControl
    {
        //----------------------------------------

        public static readonly DependencyProperty PercentProperty = DependencyProperty.Register("Percent", typeof(int), typeof(WaitIndicator), new PropertyMetadata(-1));

        /// <summary>
        /// Plain wrapper over PercentProperty; WPF bindings and styles set the dependency property
        /// directly, so logic added here would be skipped for them. The default -1 means no
        /// percentage.
        /// </summary>
        public int Percent
        {
            get { return (int)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        //----------------------------------------

        public static readonly RoutedEvent OnStartEvent = EventManager.RegisterRoutedEvent("OnStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitIndicator));
        public static readonly RoutedEvent OnStopEvent = EventManager.RegisterRoutedEvent("OnStop", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitIndicator));
        public static readonly RoutedEvent OnPauseEvent = EventManager.RegisterRoutedEvent("OnPause", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitIndicator));
        public static readonly RoutedEvent OnResumeEvent = EventManager.RegisterRoutedEvent("OnResume", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WaitIndicator));


        /// <summary>
        /// CLR wrappers over the routed events; because the events bubble, ancestor elements can
        /// also handle them through AddHandler with the static fields.
        /// </summary>
        public event RoutedEventHandler OnStart { add { AddHandler(OnStartEvent, value); } remove { RemoveHandler(OnStartEvent, value); } }
        public event RoutedEventHandler OnStop { add { AddHandler(OnStopEvent, value); } remove { RemoveHandler(OnStopEvent, value); } }
        public event RoutedEventHandler OnPause { add { AddHandler(OnPauseEvent, value); } remove { RemoveHandler(OnPauseEvent, value); } }
        public event RoutedEventHandler OnResume { add { AddHandler(OnResumeEvent, value); } remove { RemoveHandler(OnResumeEvent, value); } }

        //----------------------------------------

        public WaitIndicator()
        {
            // Loads the control's XAML content and must run before the control is used.
            InitializeComponent();
        }

        public void Start()
        {
            RaiseEvent(new RoutedEventArgs(OnStartEvent, this));
        }

        public void Stop()
        {
            RaiseEvent(new RoutedEventArgs(OnStopEvent, this));
        }

        public void Pause()
        {
            RaiseEvent(new RoutedEventArgs(OnPauseEvent, this));
        }

        public void Resume()
        {
            RaiseEvent(new RoutedEventArgs(OnResumeEvent, this));
        }
    }

    //----------------------------------------

    public class WaitIndicatorPercentConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            int n = (int)value;

            // Only -1 maps to empty text; any other number, negatives included, is formatted, e.g.
            // 42 becomes "42 %".
            if (n == -1)
            {
                return "";
            }

            string v = string.Format("{0} %", n);

            return v;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

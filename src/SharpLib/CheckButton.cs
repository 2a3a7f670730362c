using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace SharpLib
{
    /// <summary>
    /// Кнопка-переключатель; стиль значка выбирает CheckButtonStyleConverter по свойству View.
    /// </summary>
    public class CheckButton : ToggleButton
    {
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(CheckButtonView), typeof(CheckButton), new PropertyMetadata(CheckButtonView.Square));

        public CheckButtonView View
        {
            get { return (CheckButtonView)GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        public CheckButton()
        {
            // Each button loads its own copy of the style dictionary before the Style binding is
            // set.
            ResourceDictionary styles = new ResourceDictionary();
            styles.Source = new Uri("/SymeRel;component/SharpLib/CheckButton.Styles.xaml", UriKind.Relative);
            Resources.MergedDictionaries.Add(styles);

            // The first binding passes the button itself and never changes. The View binding makes
            // the converter run again whenever View changes.
            MultiBinding binding = new MultiBinding();
            binding.Converter = new CheckButtonStyleConverter();
            binding.Bindings.Add(new Binding() { RelativeSource = RelativeSource.Self });
            binding.Bindings.Add(new Binding("View") { RelativeSource = RelativeSource.Self });
            SetBinding(StyleProperty, binding);
        }
    }
}

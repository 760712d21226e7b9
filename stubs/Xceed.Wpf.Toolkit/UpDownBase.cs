// Stand-in for Xceed.Wpf.Toolkit's up/down base (outside library, not served): a text box with an up and a down
// button over a two-way bindable Value, kept within Minimum/Maximum. Only what the tool's spinners call.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public abstract class UpDownBase<T> : ContentControl
    {
        private readonly TextBox _textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        /// <summary>
        /// The typed text is kept only in this field; Xceed's up/down controls expose it as a
        /// bindable Text property, which this stub lacks.
        /// </summary>
        private string _text = string.Empty;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged((T)e.OldValue, (T)e.NewValue)));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(nameof(DefaultValue), typeof(T), typeof(UpDownBase<T>));
        public static readonly DependencyProperty ClipValueToMinMaxProperty = DependencyProperty.Register(nameof(ClipValueToMinMax), typeof(bool), typeof(UpDownBase<T>));

        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public T Minimum { get => (T)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public T Maximum { get => (T)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public T DefaultValue { get => (T)GetValue(DefaultValueProperty); set => SetValue(DefaultValueProperty, value); }
        public bool ClipValueToMinMax { get => (bool)GetValue(ClipValueToMinMaxProperty); set => SetValue(ClipValueToMinMaxProperty, value); }

        /// <summary>
        /// Builds the text box and two repeat buttons in code with no replaceable control template,
        /// unlike Xceed's controls, and spins on the buttons and arrow keys but not on the mouse
        /// wheel, which Xceed's also use.
        /// </summary>
        protected UpDownBase()
        {
            var up = new RepeatButton { Content = "\u25B2", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            var down = new RepeatButton { Content = "\u25BC", FontSize = 7, Padding = new Thickness(2, 0, 2, 0) };
            up.Click += (s, e) => OnIncrement();
            down.Click += (s, e) => OnDecrement();
            var buttons = new UniformGrid { Rows = 2, Columns = 1 };
            buttons.Children.Add(up);
            buttons.Children.Add(down);
            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Right);
            panel.Children.Add(buttons);
            panel.Children.Add(_textBox);
            Content = panel;

            _textBox.LostFocus += (s, e) => CommitText();
            _textBox.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) CommitText();
                else if (e.Key == Key.Up) { OnIncrement(); e.Handled = true; }
                else if (e.Key == Key.Down) { OnDecrement(); e.Handled = true; }
            };
        }

        private void CommitText()
        {
            string previous = _text;
            _text = _textBox.Text;
            if (previous != _text)
                OnTextChanged(previous, _text);
        }

        /// <summary>Shows the new value as text.</summary>
        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
            _text = ConvertValueToText();
            _textBox.Text = _text;
        }

        /// <summary>Takes the typed text as the value; text that doesn't convert puts the value's text back.</summary>
        protected virtual void OnTextChanged(string previousValue, string currentValue)
        {
            if (TryConvertTextToValue(currentValue, out T value))
                Value = CoerceToRange(value);
            else
                OnValueChanged(Value, Value);
        }

        protected abstract void OnIncrement();
        protected abstract void OnDecrement();
        protected abstract string ConvertValueToText();
        protected abstract bool TryConvertTextToValue(string text, out T value);
        protected abstract int Compare(T a, T b);

        /// <summary>Keeps a value within Minimum and Maximum (where they are set).</summary>
        protected T CoerceToRange(T value)
        {
            if (value == null) return value;
            if (Minimum != null && Compare(value, Minimum) < 0) return Minimum;
            if (Maximum != null && Compare(value, Maximum) > 0) return Maximum;
            return value;
        }

        /// <summary>A step past a bound stops at the bound when ClipValueToMinMax is set, else the value stays.</summary>
        protected void Step(T stepped)
        {
            T clipped = CoerceToRange(stepped);
            if (ClipValueToMinMax || Compare(clipped, stepped) == 0)
                Value = clipped;
        }
    }
}

// Stand-in for DevExpress.Xpf.Editors.ButtonEdit (outside library, not served): a text editor over a two-way
// bindable EditValue. Typed text is converted to the type the value holds and offered through the routed
// EditValueChanging event first; a handler that sets IsCancel keeps the previous value.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DevExpress.Xpf.Editors
{
    public delegate void EditValueChangingEventHandler(object sender, EditValueChangingEventArgs e);

    public class EditValueChangingEventArgs : RoutedEventArgs
    {
        public EditValueChangingEventArgs(RoutedEvent routedEvent, object oldValue, object newValue) : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
        public bool IsCancel { get; set; }
    }

    /// <summary>
    /// This stub is a plain WPF TextBox with no buttons, unlike DevExpress's ButtonEdit, which
    /// derives from TextEdit and shows a default button unless AllowDefaultButton is turned off.
    /// </summary>
    public class ButtonEdit : TextBox
    {
        public static readonly RoutedEvent EditValueChangingEvent = EventManager.RegisterRoutedEvent(nameof(EditValueChanging),
            RoutingStrategy.Bubble, typeof(EditValueChangingEventHandler), typeof(ButtonEdit));

        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(ButtonEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ButtonEdit)d).Text = Convert.ToString(e.NewValue)));

        public event EditValueChangingEventHandler EditValueChanging
        {
            add { AddHandler(EditValueChangingEvent, value); }
            remove { RemoveHandler(EditValueChangingEvent, value); }
        }

        public object EditValue { get => GetValue(EditValueProperty); set => SetValue(EditValueProperty, value); }

        public ButtonEdit()
        {
            LostFocus += (s, e) => CommitText();
            PreviewKeyDown += (s, e) => { if (e.Key == Key.Enter) CommitText(); };
        }

        private void CommitText()
        {
            object oldValue = EditValue;
            if (Text == Convert.ToString(oldValue))
                return;

            object newValue;
            try
            {
                newValue = string.IsNullOrEmpty(Text) ? null
                    : oldValue == null || oldValue is string ? Text
                    : TypeDescriptor.GetConverter(oldValue.GetType()).ConvertFromInvariantString(Text);
            }
            catch (Exception)
            {
                Text = Convert.ToString(oldValue);
                return;
            }

            var args = new EditValueChangingEventArgs(EditValueChangingEvent, oldValue, newValue);
            RaiseEvent(args);
            if (args.IsCancel)
                Text = Convert.ToString(oldValue);
            else
                EditValue = newValue;
        }
    }
}

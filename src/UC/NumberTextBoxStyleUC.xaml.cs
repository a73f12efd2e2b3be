/*
 * Number box that holds an integer from 1 to 100 in the NumberValue dependency property and
 * mirrors it into TbxNumber. Typed input is filtered to digits and parsed on each text change. The
 * parsed number is written into NumberValue, where coercion clamps it, and the text is then
 * rewritten to the clamped value. Setting the property from code updates the text through the
 * change callback but raises no NumberValueChanged.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DaltaDor.UC
{
    /// <summary>
    /// 数字输入框，取值 1-100
    /// </summary>
    public partial class NumberTextBoxStyleUC : UserControl
    {
        /// <summary>
        /// The default is 100. CoerceNumberValue clamps every set, and the change callback runs
        /// only when the coerced value actually differs.
        /// </summary>
        public static readonly DependencyProperty NumberValueProperty = DependencyProperty.Register(
            nameof(NumberValue), typeof(int), typeof(NumberTextBoxStyleUC),
            new PropertyMetadata(100, OnNumberValuePropertyChanged, CoerceNumberValue));

        public static readonly RoutedEvent NumberValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(NumberValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(NumberTextBoxStyleUC));

        public NumberTextBoxStyleUC()
        {
            InitializeComponent();
            // The change callback does not run for the default value, so the text is filled here
            // once.
            TbxNumber.Text = NumberValue.ToString();
        }

        public int NumberValue
        {
            get
            {
                return (int)GetValue(NumberValueProperty);
            }
            set
            {
                SetValue(NumberValueProperty, value);
            }
        }

        /// <summary>
        /// Raised only when the user types a new number, not when NumberValue is set from code.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int> NumberValueChanged
        {
            add
            {
                AddHandler(NumberValueChangedEvent, value);
            }
            remove
            {
                RemoveHandler(NumberValueChangedEvent, value);
            }
        }

        private static object CoerceNumberValue(DependencyObject d, object value)
        {
            // For example, 250 becomes 100 and 0 becomes 1.
            return Math.Max(1, Math.Min(100, (int)value));
        }

        private static void OnNumberValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uc = (NumberTextBoxStyleUC)d;
            uc.SetText();
        }

        private void SetText()
        {
            // Rewriting only on a difference leaves the caret where the user put it while the text
            // already matches. After a rewrite the caret moves to the end.
            if (TbxNumber.Text != NumberValue.ToString())
            {
                TbxNumber.Text = NumberValue.ToString();
                TbxNumber.CaretIndex = TbxNumber.Text.Length;
            }
        }

        private void TbxNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any input chunk that holds a non-digit, so a minus sign or a letter never
            // reaches the text.
            e.Handled = !e.Text.All(char.IsDigit);
        }

        private void TbxNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            // 空白或非数字时先不处理，等待继续输入
            if (!int.TryParse(TbxNumber.Text, out int value))
            {
                return;
            }
            // Example: typing 250 sets NumberValue, coercion makes it 100, SetText puts 100 back
            // in the box, and the event fires only if the old value was not already 100.
            int oldValue = NumberValue;
            NumberValue = value;
            SetText();
            if (NumberValue != oldValue)
            {
                RaiseEvent(new RoutedPropertyChangedEventArgs<int>(oldValue, NumberValue, NumberValueChangedEvent));
            }
        }
    }
}

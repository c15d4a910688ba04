// Stand-in for the Extended WPF Toolkit (Xceed, not available as a package): a text box holding a nullable Value, bound two-way by
// default, with a Minimum; Up/Down keys step the value. Only the members OCM_Manager's XAML and code use.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public abstract class UpDownBase<T> : TextBox where T : struct, IComparable<T>
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceToMinimum));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty CultureInfoProperty = DependencyProperty.Register("CultureInfo", typeof(CultureInfo), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(CultureInfo.CurrentCulture, OnValueChanged));

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public CultureInfo CultureInfo
        {
            get { return (CultureInfo)GetValue(CultureInfoProperty); }
            set { SetValue(CultureInfoProperty, value); }
        }

        protected abstract string Format(T value, CultureInfo culture);
        protected abstract bool TryParse(string text, CultureInfo culture, out T value);
        protected abstract T Step(T value, int direction);

        private static object CoerceToMinimum(DependencyObject d, object baseValue)
        {
            var control = (UpDownBase<T>)d;
            var value = (T?)baseValue;
            if (value.HasValue && control.Minimum.HasValue && value.Value.CompareTo(control.Minimum.Value) < 0)
                return control.Minimum;
            return baseValue;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (UpDownBase<T>)d;
            control.Text = control.Value.HasValue ? control.Format(control.Value.Value, control.CultureInfo) : string.Empty;
        }

        /// <summary>Typed text becomes the Value when focus leaves; text that does not parse is put back.</summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            T parsed;
            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (TryParse(Text, CultureInfo, out parsed))
                Value = parsed;
            OnValueChanged(this, new DependencyPropertyChangedEventArgs());
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                T current;
                if (!TryParse(Text, CultureInfo, out current))
                    current = Value ?? Minimum ?? default(T);
                Value = Step(current, e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }

    public class IntegerUpDown : UpDownBase<int>
    {
        protected override string Format(int value, CultureInfo culture) { return value.ToString(culture); }
        protected override bool TryParse(string text, CultureInfo culture, out int value) { return int.TryParse(text, NumberStyles.Integer, culture, out value); }
        protected override int Step(int value, int direction) { return value + direction; }
    }

    public class DoubleUpDown : UpDownBase<double>
    {
        protected override string Format(double value, CultureInfo culture) { return value.ToString(culture); }
        protected override bool TryParse(string text, CultureInfo culture, out double value) { return double.TryParse(text, NumberStyles.Float, culture, out value); }
        protected override double Step(double value, int direction) { return value + direction; }
    }

    /// <summary>Up/Down step the day; the text follows CultureInfo's short date and long time patterns.</summary>
    public class DateTimeUpDown : UpDownBase<DateTime>
    {
        protected override string Format(DateTime value, CultureInfo culture) { return value.ToString("G", culture); }
        protected override bool TryParse(string text, CultureInfo culture, out DateTime value) { return DateTime.TryParse(text, culture, DateTimeStyles.None, out value); }
        /// <summary>
        /// This stub always steps a whole day, while the toolkit's DateTimeUpDown steps whichever
        /// date or time part the caret is in.
        /// </summary>
        protected override DateTime Step(DateTime value, int direction) { return value.AddDays(direction); }
    }
}

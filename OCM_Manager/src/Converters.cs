/*
 * WPF binding converters that turn a count or a pair of flags into Visibility, or a flag into a
 * foreground brush. The two single-value converters throw on ConvertBack, while the multi-value
 * one splits the incoming value on spaces.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace OCM_Manager
{
    public class ItemSelectedToVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 maps null to 0, so null or zero collapses the element; any other
            // number, such as 3 selected items, shows it.
            if (Convert.ToInt32(value) == 0 ) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ButtonIsEnabledForeground : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // True gives blue; false or null gives gray.
            if (Convert.ToBoolean(value) ) return Brushes.Blue;
            return Brushes.Gray;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class OptionsAllowedToListenPortVisibility : IMultiValueConverter
    {
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Needs at least two bound values, and is visible only when both of them convert to
            // true.
            if (Convert.ToBoolean(values[0]) && Convert.ToBoolean(values[1]))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string  [] dataList = null;
            // Splits the text on single spaces, so "a b" becomes two elements. A null value
            // returns null.
            if (value != null)
                return (dataList = value.ToString().Split(' '));
            return dataList;
        }
    }
}

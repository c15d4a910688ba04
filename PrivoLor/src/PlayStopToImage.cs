/*
 * Three one-way WPF binding converters: a boolean picks a stop or play image URI, a boolean picks
 * Visible or Collapsed, and a non-empty IvrAction list yields Visible. Each ConvertBack throws, so
 * bindings that use these converters must not write back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class PlayStopToImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToBoolean turns null into false, so an unset value shows the play icon; a
            // string such as "True" is parsed.
            if (Convert.ToBoolean(value))
            {
                return new Uri("/OCM Monitor;component/Resources/Media-Stop.png", UriKind.Relative);
            }
            else
            {
                return new Uri("/OCM Monitor;component/Resources/circled-play.png", UriKind.Relative);
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    public class UseConfirmatioToActionVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Convert.ToBoolean(value)) return Visibility.Visible;
            return Visibility.Collapsed;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ActionListToVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a List of IvrAction; a null or another type makes the cast or
            // Count throw instead of collapsing.
            if (((System.Collections.Generic.List<GlobalTypes.IVR.IvrAction>)value).Count > 0) return Visibility.Visible;
            return Visibility.Collapsed;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

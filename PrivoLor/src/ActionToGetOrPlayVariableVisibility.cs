/*
 * One-way converter that shows a variable field for actions that collect keys or digits or play
 * text, and collapses it for every other type. The action type may come as an IvrActions value or
 * as its member name in a string.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToGetOrPlayVariableVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IvrActions ivrAction = IvrActions.None;

            // Null and empty strings skip parsing and stay None, which collapses. A non-empty
            // string that names no member makes Enum.Parse throw.
            if (value is string && !string.IsNullOrEmpty(value.ToString()))
            {
                ivrAction = (IvrActions)Enum.Parse(typeof(IvrActions), value.ToString());
            }

            if (value is IvrActions)
            {
                ivrAction = (IvrActions)value;
            }

            switch (ivrAction)
            {
                // These five collect and play types share the field, and every other type,
                // including None, falls to the default. For example "PlayText" shows the field and
                // "Stop" collapses it.
                case IvrActions.CollectIncomingKey:
                    return Visibility.Visible;
                case IvrActions.PlayText:
                    return Visibility.Visible;
                case IvrActions.CollectTimeOut:
                    return Visibility.Visible;
                case IvrActions.CollectDigits:
                    return Visibility.Visible;
                case IvrActions.CollectTimeIn:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always throws, so the binding must stay one-way.
            throw new NotImplementedException();
        }
    }
}

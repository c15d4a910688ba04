/*
 * One-way converter that shows an element only for CollectIncomingKey actions and collapses it for
 * every other type. The action type may come as an IvrActions value or as its member name in a
 * string.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToGetVariableVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IvrActions ivrAction = IvrActions.None;

            // Null or empty input stays None and collapses. A non-empty string that is not a
            // member name makes Enum.Parse throw ArgumentException.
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
                case IvrActions.CollectIncomingKey:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

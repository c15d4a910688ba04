/*
 * One-way converter that shows an element only for Transfer actions and collapses it for anything
 * else. The action type may come as an IvrActions value or as its member name in a string.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class TransferActionToVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IvrActions ivrAction = IvrActions.None;

            if (value is string && !string.IsNullOrEmpty(value.ToString()))
            {
                // A string that names no enum member leaves the action as None.
                IvrActions parsedAction;
                // TryParse does not throw. Numeric text also parses, to the member with that value
                // or to an unnamed value.
                if (Enum.TryParse(value.ToString(), out parsedAction))
                    ivrAction = parsedAction;
            }

            // A boxed IvrActions is handled here instead of the string branch; a value cannot be
            // both types, so only one of the two branches runs.
            if (value is IvrActions)
            {
                ivrAction = (IvrActions)value;
            }

            switch (ivrAction)
            {
                case IvrActions.Transfer:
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

/*
 * One-way converter that turns an action type into a boolean: false for CollectIncomingKey and
 * SendOutCall, and true for every other IvrActions value.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionTypeToActionDisabled : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed IvrActions is handled, and a string holding a member name is not parsed
            // here.
            if (value is IvrActions)
            {
                IvrActions ivrAction = (IvrActions)value;
                switch (ivrAction)
                {
                    case IvrActions.CollectIncomingKey:
                        return false;
                    case IvrActions.SendOutCall:
                        return false;
                    default:
                        return true;
                }
            }
            // Input that is not an IvrActions value returns Visibility.Collapsed rather than a
            // boolean.
            return Visibility.Collapsed;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always throws, so the binding must stay one-way.
            throw new NotImplementedException();
        }
    }
}

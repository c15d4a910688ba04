/*
 * One-way converter that shows the digit-limit field only for CollectDigits, CollectTimeIn and
 * CollectTimeOut actions. It reads the action type as an IvrActions value or as its member name in
 * a string.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToMaxDigitsVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
             IvrActions ivrAction = IvrActions.None;

            // Null and empty strings stay None and collapse. Any other string must be an exact
            // member name, or Enum.Parse throws.
            if (value is string && !string.IsNullOrEmpty(value.ToString()))
            {
                ivrAction = (IvrActions)Enum.Parse(typeof(IvrActions), value.ToString());
            }

            if (value is IvrActions)
            {
                ivrAction = (IvrActions)value;
            }

            // For example, "CollectDigits" yields Visible and "PlayText" yields Collapsed.
            switch (ivrAction)
            {
                case IvrActions.CollectDigits:
                    return Visibility.Visible;
                case IvrActions.CollectTimeIn:
                    return Visibility.Visible;
                case IvrActions.CollectTimeOut:
                    return Visibility.Visible;
                default:
                    return Visibility.Collapsed;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always throws, so bindings must be one-way.
            throw new NotImplementedException();
        }
    }
}

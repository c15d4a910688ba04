using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    /// <summary>
    /// Shows a control only for Transfer actions; input may be the enum or its name as text.
    /// </summary>
    public class TransferActionToVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            IvrActions ivrAction = IvrActions.None;

            if (value is string && !string.IsNullOrEmpty(value.ToString()))
            {
                // Enum.Parse throws on a string that names no enum member.
                ivrAction = (IvrActions)Enum.Parse(typeof(IvrActions), value.ToString());
            }

            if (value is IvrActions)
            {
                ivrAction = (IvrActions)value;
            }

            // Anything unrecognised stays None and is collapsed.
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
            throw new NotImplementedException();
        }
    }
}

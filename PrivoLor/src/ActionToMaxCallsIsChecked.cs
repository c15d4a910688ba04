/*
 * Two-way converter that ties a check box to an IvrAction's IsMaximumCallsBeforeQueueUsed flag.
 * Convert reads the flag, or gives false when no action is bound. ConvertBack sets the flag on the
 * selected item of the ListView parameter.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToMaxCallsIsChecked : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.IsMaximumCallsBeforeQueueUsed;
            }
            else
                return false;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is ListView)
            {
                ListView lv = (ListView)parameter;
                // Convert.ToBoolean treats null as false and also accepts "True" or "False" text.
                // With no selection nothing is written and false is returned.
                if (lv.SelectedItem != null)
                {
                    ((IvrAction)lv.SelectedItem).IsMaximumCallsBeforeQueueUsed = Convert.ToBoolean(value);
                    return Convert.ToBoolean(value);
                }
            }
            return false;
        }
    }
}

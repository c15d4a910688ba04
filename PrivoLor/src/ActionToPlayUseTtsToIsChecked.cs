/*
 * Two-way converter that binds a check box to an IvrAction's UseTts flag. Convert reads the flag,
 * or gives false with no action bound. ConvertBack sets the flag on the selected item of the
 * ListView parameter.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToPlayUseTtsToIsChecked : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.UseTts;
            }
            else
                return false;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is ListView)
            {
                ListView lv = (ListView)parameter;
                // Convert.ToBoolean maps null to false. With no selected item the flag is not
                // written and false goes back to the binding.
                if (lv.SelectedItem != null)
                {
                    ((IvrAction)lv.SelectedItem).UseTts = Convert.ToBoolean(value);
                    return Convert.ToBoolean(value);
                }
            }
            return false;
        }
    }
}

/*
 * Two-way converter that binds a check box to an IvrAction's HasToSaveToLocalVariable flag.
 * Convert reads the flag, or gives false with no action bound. ConvertBack sets the flag on the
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
    public class ActionToToSaveLocalVar : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.HasToSaveToLocalVariable;
            }
            else
                return false;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is ListView)
            {
                ListView lv = (ListView)parameter;
                // The value goes through Convert.ToBoolean, so null becomes false. With no
                // selection the action is unchanged and false is returned.
                if (lv.SelectedItem != null)
                {
                    ((IvrAction)lv.SelectedItem).HasToSaveToLocalVariable = Convert.ToBoolean(value);
                    return Convert.ToBoolean(value);
                }
            }
            return false;
        }
    }
}

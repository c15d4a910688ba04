/*
 * Two-way converter between an IvrAction and its list of variable input parameters. Convert
 * exposes the action's list as an items source. ConvertBack writes an edited list onto the action
 * selected in the ListView passed as the converter parameter.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionGetVariableInputParamsItemsSource : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.GetVariableInputParams;
            }
            else
                return null;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is ListView)
            {
                ListView lv = (ListView)parameter;
                // Without a selected item nothing is written and null goes back to the binding.
                // The value must be a List<InputParameter>, or the cast throws.
                if (lv.SelectedItem != null)
                {
                    ((IvrAction)lv.SelectedItem).GetVariableInputParams = (List<GlobalTypes.IVR.InputParameter>)value;
                    return (List<GlobalTypes.IVR.InputParameter>)value;
                }
            }
            return null;
        }
    }
}

/*
 * Two-way converter between an IvrAction and its action type. When the user picks a new type,
 * ConvertBack passes the new type and the selected row index to
 * ScenarioWindow.OnEventActionTypeChanged rather than setting the action's field itself.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToActionType : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not an IvrAction shows as SendJson.
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.actionType;
            }
            else
                return IvrActions.SendJson;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(parameter is ListView)
            {
                ListView lv = (ListView)parameter;
                // The notification fires only when there is a selection. The value is cast to
                // IvrActions and returned in every case, so a null or a value of another type
                // throws.
                if(lv.SelectedItems.Count > 0)
                {
                    IvrActions action = (IvrActions)value;
                    int index = lv.SelectedIndex;
                    ScenarioWindow.OnEventActionTypeChanged(action, index);
                }
            }

            return (IvrActions)value;

        }
    }
}

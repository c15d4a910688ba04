/*
 * Two-way converter for an IvrAction's ActionWaitTime. Convert shows the action's wait time, or
 * 5000 when no action is bound. ConvertBack writes an edited integer to the item at the selected
 * index of the ListView parameter.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToActionWaitTime : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.ActionWaitTime;
            }
            else
                return 5000;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value writes nothing and returns 100, which is not Convert's default of 5000.
            // A non-null value must be a boxed int, or the cast throws.
            if (value != null)
            {
                if (parameter is ListView)
                {
                    ListView lv = (ListView)parameter;
                    if (lv.SelectedItem != null)
                    {
                        // SelectedIndex addresses the ObservableCollection<IvrAction> that is the
                        // ListView's ItemsSource, so the write lands on the selected item.
                        int index = lv.SelectedIndex;
                        ((IvrAction)((ObservableCollection<IvrAction>)lv.ItemsSource)[index]).ActionWaitTime = (int)value;
                    }
                }

                return (int)value;
            }
            else
                return 100;
        }
    }
}

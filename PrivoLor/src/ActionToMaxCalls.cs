/*
 * Two-way converter for an IvrAction's MaximumTransferAttempts. Convert shows the count, or 1 with
 * no action bound. ConvertBack writes an edited integer to the item at the selected index of the
 * ListView parameter.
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
    public class ActionToMaxCalls : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.MaximumTransferAttempts;
            }
            else
                return 1;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value changes nothing and returns 1, the same as Convert's default. Otherwise
            // the value must be a boxed int.
            if (value != null)
            {
                if (parameter is ListView)
                {
                    ListView lv = (ListView)parameter;
                    if (lv.SelectedItem != null)
                    {
                        // The ListView's ItemsSource must be an ObservableCollection<IvrAction>
                        // for this indexed write to work.
                        int index = lv.SelectedIndex;
                        ((IvrAction)((ObservableCollection<IvrAction>)lv.ItemsSource)[index]).MaximumTransferAttempts = (int)value;
                    }
                }

                return (int)value;
            }
            else
                return 1;
        }
    }
}

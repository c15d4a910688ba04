/*
 * Two-way converter for an IvrAction's MaximumNimerOfCollectedKeys. Convert shows the limit, or 10
 * with no action bound. ConvertBack writes an edited integer to the item at the selected index of
 * the ListView parameter.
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
    public class ActionToMaxDigits : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.MaximumNimerOfCollectedKeys;
            }
            else
                return 10;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value writes nothing and returns 10, the same default as Convert. A non-null
            // value must be a boxed int, or the cast throws.
            if (value != null)
            {
                if (parameter is ListView)
                {
                    ListView lv = (ListView)parameter;
                    if (lv.SelectedItem != null)
                    {
                        // The index is applied to the ListView's ItemsSource, which must be an
                        // ObservableCollection<IvrAction>.
                        int index = lv.SelectedIndex;
                        ((IvrAction)((ObservableCollection<IvrAction>)lv.ItemsSource)[index]).MaximumNimerOfCollectedKeys = (int)value;
                    }
                }

                return (int)value;
            }
            else
                return 10;
        }
    }
}

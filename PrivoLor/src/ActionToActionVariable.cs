/*
 * Two-way converter for an IvrAction's ActionVariable text. Convert reads it, or gives an empty
 * string when no action is bound. ConvertBack stores the edited text on the item at the selected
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
    public class ActionToActionVariable : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.ActionVariable;
            }
            else
                return string.Empty;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is ListView)
            {
                ListView lv = (ListView)parameter;
                // The ItemsSource must be an ObservableCollection<IvrAction>. The value must not
                // be null, since ToString is called on it both here and at the return.
                if (lv.SelectedItem != null)
                {
                    int index = lv.SelectedIndex;
                    ((IvrAction)((ObservableCollection<IvrAction>)lv.ItemsSource)[index]).ActionVariable = value.ToString();
                }
            }

            return value.ToString();
        }
    }
}

/*
 * One-way converter that gives an IvrAction's get-variable methods as an items source. With no
 * action bound, it builds a new IvrAction and returns the result of its SetGetVariableMethods
 * instead.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToGetVariableMethodsItemsSource : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                return action.GetVariableMethods;
            }
            else
                return new IvrAction().SetGetVariableMethods();

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always throws, so the binding must stay one-way.
            throw new NotFiniteNumberException();
        }
    }
}

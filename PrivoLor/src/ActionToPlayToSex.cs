/*
 * Two-way converter between an IvrAction's VariableMale setting and the strings "female" and
 * "male". Convert maps Female to "female" and anything else to "male". ConvertBack maps the text
 * back onto the selected item of the ListView parameter, using Male for any other text.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToPlayToSex : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                // Any value other than Female and Male also displays as "male".
                switch (action.VariableMale)
                {
                    case Males.Female:
                        return "female";
                    case Males.Male:
                        return "male";
                    default:
                        return "male";
                }
            }
            else
                return Males.Male;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is ListView)
            {
                ListView lv = (ListView)parameter;
                if (lv.SelectedItem != null)
                {
                    // Matching is exact and case-sensitive, so "Female" falls to the default and
                    // stores Male. The value must not be null, since ToString is called on it.
                    switch (value.ToString())
                    {
                        case "female":
                            ((IvrAction)lv.SelectedItem).VariableMale = Males.Female;
                            return Males.Female;
                        case "male":
                            ((IvrAction)lv.SelectedItem).VariableMale = Males.Male;
                            return Males.Male;
                        default:
                            ((IvrAction)lv.SelectedItem).VariableMale = Males.Male;
                            return Males.Male;
                    }
                }
            }
            // Without a ListView parameter or a selection, the action is left unchanged and Male
            // is returned.
            return Males.Male;
        }
    }
}

/*
 * Converts a list of phone keys to a comma-separated string for display, and parses such a string
 * back into a list of keys.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionKeyToString : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is List<PhoneKey>)
            {
                string result = string.Empty;
                foreach (PhoneKey key in (List<PhoneKey>)value)
                {
                    // Each key is rendered by PhoneKeyConvertor and followed by a comma, and the
                    // last comma is trimmed: two keys give "a,b", and an empty list gives an empty
                    // string.
                    result += PhoneKeyConvertor.PhoneKeyToString(key) + ",";
                }
                return result.TrimEnd(',');
            }
            else
                return string.Empty;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Symbols are rewritten to the member names before parsing, so "*,#" becomes
            // "Star,Hash".
            string keys = value.ToString().Replace("*", "Star").Replace("#", "Hash");
            List<PhoneKey> actionKeys = new List<PhoneKey>();
            foreach (var key in keys.Split(','))
            {
                PhoneKey phoneKey;
                // Entries that do not parse are dropped without notice, so "Star,x,Hash" yields
                // two keys. Enum.TryParse also accepts numeric text.
                if (Enum.TryParse(key, out phoneKey))
                {
                    actionKeys.Add(phoneKey);
                }
            }

            return actionKeys;
        }
    }
}

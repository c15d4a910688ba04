/*
 * Converts a connection status value to a relative resource URI for a network status icon, for use
 * in a one-way binding. Only "Green" and "Red" get their own icons; null and every other value
 * fall back to the offline icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace OCM_Manager.Subforms
{
    public class ConnectionToImage : IValueConverter
    {
        object IValueConverter.Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null status is treated as offline.
            if (value == null)
            {
                return new Uri("/OCM Manager;component/Resources/network-status-offline-icon.png",
                    UriKind.Relative);
            }

            // Matching is on the string form and is case-sensitive, so "green" gets the offline
            // icon.
            var convvalue = value.ToString();

            if (convvalue == "Green")
                return new Uri("/OCM Manager;component/Resources/network-status-icon.png",
                    UriKind.Relative);

            if (convvalue == "Red")
                return new Uri("/OCM Manager;component/Resources/network-status-busy-icon.png",
                    UriKind.Relative);

            return new Uri("/OCM Manager;component/Resources/network-status-offline-icon.png",
                UriKind.Relative);
        }

        object IValueConverter.ConvertBack(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}

/*
 * Maps a queue item's state to a background colour name, for use in a one-way binding. For
 * example, InProgress becomes "LightBlue", and any unlisted state becomes "Transparent".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using GlobalTypes.Queue.Item;

namespace OCM_Manager.Subforms
{
    public class ItemStateToBackground : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Each check unboxes the value again, so the bound value must be a QueueItemStates.
            if ((QueueItemStates) value == QueueItemStates.Waiting) return "Transparent";
            
            if ((QueueItemStates) value == QueueItemStates.Aborted) return "Red";

            if ((QueueItemStates) value == QueueItemStates.InProgress) return "LightBlue";

            if ((QueueItemStates) value == QueueItemStates.Completed) return "Chartreuse";
            
            if ((QueueItemStates) value == QueueItemStates.OnHold) return "LightGray";

            return "Transparent";
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Going from a colour back to a state is not supported.
            throw new NotImplementedException();
        }
    }
}

/*
 * Provides one-way WPF value converters that turn queue item states, call states, connection
 * states and a locale code into display values: a colour name for a background, or a relative
 * resource image URI. Each converter is independent and keeps no state. The binding engine calls
 * Convert with the bound value and, for the locale converter, with the binding's
 * ConverterParameter as well. Every chain of checks ends in a fallback for inputs that match no
 * listed case. ConvertBack throws in each converter, so they only work for bindings that flow from
 * source to target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using GlobalTypes.Queue.Item;
using PrivoLor.Data;

namespace PrivoLor
{
    /// <summary>
    /// Maps a queue item state to a background colour name, returned as a plain string rather than
    /// as a brush.
    /// </summary>
    public class ItemStateToBackground : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed straight to QueueItemStates, so a null throws here. Finalized
            // and every unlisted state both give Transparent. For example, QN_SCENARIO_SENT has no
            // branch here and falls through to Transparent, even though the image converter gives
            // it its own icon.
            if ((QueueItemStates)value == QueueItemStates.QN_FINALIZED)
                return "Transparent";
            else if ((QueueItemStates)value == QueueItemStates.QN_UNSUCCESSFUL)
                return "Red";
            else if ((QueueItemStates)value == QueueItemStates.QN_INPROGRESS)
                return "LightBlue";
            else if ((QueueItemStates)value == QueueItemStates.QN_SUCCESSFUL)
                return "Chartreuse";
            else if ((QueueItemStates)value == QueueItemStates.QN_DISABLED)
                return "LightGray";
            else
                return "Transparent";
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Turning a colour back into a state is not supported, so a TwoWay or OneWayToSource
            // binding that uses this converter throws when it writes back.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Chooses the status icon for a queue item state as a relative resource URI.
    /// </summary>
    public class ItemStateToImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Each check compares the same unboxed value, so at most one branch matches.
            // QN_DISABLED and QN_ANYWAYDISABLED share one icon, and any state not listed falls
            // back to the same icon as QN_FINALIZED.
            if ((QueueItemStates)value == QueueItemStates.QN_INPROGRESS_STATIC)
                return new Uri("/OCM Monitor;component/Resources/Error.png", UriKind.Relative);
            else if ((QueueItemStates)value == QueueItemStates.QN_FINALIZED)
                return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
            else if ((QueueItemStates)value == QueueItemStates.QN_UNSUCCESSFUL)
                return new Uri("/OCM Monitor;component/Resources/unsuccessful.png", UriKind.Relative);
            else if ((QueueItemStates)value == QueueItemStates.QN_INPROGRESS)
                return new Uri("/OCM Monitor;component/Resources/inprogress.png", UriKind.Relative);
            else if ((QueueItemStates)value == QueueItemStates.QN_SUCCESSFUL)
                return new Uri("/OCM Monitor;component/Resources/successful.png", UriKind.Relative);
            else if ((QueueItemStates)value == QueueItemStates.QN_SCENARIO_SENT)
                return new Uri("/OCM Monitor;component/Resources/readyToRepeat.png", UriKind.Relative);
            else if ((QueueItemStates)value == QueueItemStates.QN_DISABLED)
                return new Uri("/OCM Monitor;component/Resources/RaceFlag.png", UriKind.Relative);
            else if ((QueueItemStates)value == QueueItemStates.QN_ANYWAYDISABLED)
                return new Uri("/OCM Monitor;component/Resources/RaceFlag.png", UriKind.Relative);
            else
                return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Reduces the many call states to three icons: on-hook, ringing and talking.
    /// </summary>
    public class CallStateToStatusImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires the bound value to be a CallStates, so a null throws before the
            // switch is reached.
            GlobalTypes.Call.CallStates callState = (GlobalTypes.Call.CallStates)value;

            switch (callState)
            {
                // none, restoreConnection, restoreinProgress, gsmdisconnect and callRejected all
                // show the on-hook icon.
                case GlobalTypes.Call.CallStates.none:
                    return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.restoreConnection:
                    return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.restoreinProgress:
                    return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.gsmdisconnect:
                    return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.callRejected:
                    return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.callStarted:
                    return new Uri("/OCM Monitor;component/Resources/ringing.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.ringingStarted:
                    return new Uri("/OCM Monitor;component/Resources/ringing.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.rejectedBYmultyDalling:
                    return new Uri("/OCM Monitor;component/Resources/ringing.png", UriKind.Relative);
                // The remaining listed states, including errorDALLING and
                // calldiconnectedbyabonent, map to the talking icon rather than to on-hook.
                case GlobalTypes.Call.CallStates.callTalking:
                    return new Uri("/OCM Monitor;component/Resources/talking.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.callOnHold:
                    return new Uri("/OCM Monitor;component/Resources/talking.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.errorDALLING:
                    return new Uri("/OCM Monitor;component/Resources/talking.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.callFinishedbyHostDialler:
                    return new Uri("/OCM Monitor;component/Resources/talking.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.inputSequenceFinished:
                    return new Uri("/OCM Monitor;component/Resources/talking.png", UriKind.Relative);
                case GlobalTypes.Call.CallStates.calldiconnectedbyabonent:
                    return new Uri("/OCM Monitor;component/Resources/talking.png", UriKind.Relative);

                // Any CallStates value without a case of its own shows the on-hook icon.
                default:
                    return new Uri("/OCM Monitor;component/Resources/onhook.png", UriKind.Relative);
            }
               
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Picks a network status icon: one for opened, one for closed, and an offline icon for every
    /// other ConnectionStates value.
    /// </summary>
    public class ConnectionToImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((ConnectionStates)value == ConnectionStates.opened)
            {
                return new Uri("/OCM Monitor;component/Resources/network-status-icon.png", UriKind.Relative);
            }
            else if ((ConnectionStates)value == ConnectionStates.closed)
            {
                return new Uri("/OCM Monitor;component/Resources/network-status-busy-icon.png", UriKind.Relative);
            }
            else
            {
                return new Uri("/OCM Monitor;component/Resources/network-status-offline-icon.png", UriKind.Relative);
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Chooses a localized banner image. ConverterParameter names which image is wanted, and the
    /// bound value is a locale code.
    /// </summary>
    public class LocaleToPreparingImage : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // parameter must be non-null because ToString is called on it directly; the same holds
            // for value inside both branches.
            string prm= parameter.ToString();

            if (prm== "imgPreparing")
            {
                // Locale codes are matched exactly and case-sensitively, so "EN" or "en-US" fall
                // to the default, which here is the locale-neutral preparing.png.
                switch (value.ToString())
                {
                    case "en":
                        return new Uri("/OCM Monitor;component/Resources/preparingque_en.png", UriKind.Relative);

                    case "ru":
                        return new Uri("/OCM Monitor;component/Resources/preparingque_ru.png", UriKind.Relative);

                    case "ro":
                        return new Uri("/OCM Monitor;component/Resources/preparingque_ro.png", UriKind.Relative);

                    default:
                        return new Uri("/OCM Monitor;component/Resources/preparing.png", UriKind.Relative);
                }
            }
            else if (prm == "imgQueueCompleted")
            {
                switch (value.ToString())
                {
                    case "en":
                        return new Uri("/OCM Monitor;component/Resources/queue-completed_en.png", UriKind.Relative);

                    case "ru":
                        return new Uri("/OCM Monitor;component/Resources/queue-completed_ru.png", UriKind.Relative);

                    case "ro":
                        return new Uri("/OCM Monitor;component/Resources/queue-completed_ro.png", UriKind.Relative);

                    // Unlike the preparing image, an unknown locale here falls back to the English
                    // completed image.
                    default:
                        return new Uri("/OCM Monitor;component/Resources/queue-completed_en.png", UriKind.Relative);
                }
            }

            // Any parameter other than the two known names gives the generic preparing image
            // without looking at value.
            return new Uri("/OCM Monitor;component/Resources/preparing.png", UriKind.Relative);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

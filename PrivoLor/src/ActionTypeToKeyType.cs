/*
 * One-way converter that gives the label for an action type's key by looking up application
 * resources and returning their text. Seven action types map to a resource, and CollectTimeIn and
 * CollectTimeOut share AsEnd. Other types and input that is not an IvrActions value give an empty
 * string.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionTypeToKeyType : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrActions)
            {
                IvrActions action = (IvrActions)value;
                switch (action)
                {
                    case IvrActions.SendToAi:
                        // FindResource throws ResourceReferenceKeyNotFoundException when a key is
                        // missing, so each of these keys must be defined in the application
                        // resources. ToString yields the text when the resource is a string.
                        return Application.Current.FindResource("AsConfirmation").ToString();
                    case IvrActions.SendJson:
                        return Application.Current.FindResource("AsNext").ToString();
                    // Both collect-time actions show the same AsEnd label.
                    case IvrActions.CollectTimeIn:
                        return Application.Current.FindResource("AsEnd").ToString();
                    case IvrActions.CollectTimeOut:
                        return Application.Current.FindResource("AsEnd").ToString();
                    case IvrActions.SendOutCall:
                        return Application.Current.FindResource("AsDial").ToString();
                    case IvrActions.Transfer:
                        return Application.Current.FindResource("AsEXT").ToString();
                    case IvrActions.Stop:
                        return Application.Current.FindResource("AsStop").ToString();
                    default:
                        return string.Empty;
                }
            }
            else
                return string.Empty;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack always throws, so the binding must stay one-way.
            throw new NotImplementedException();
        }
    }
}

/*
 * One-way converter that resolves an ExitPointer to the node it jumps to on success. It searches
 * the nodes of the first step of the IvrConfiguration passed as the converter parameter and
 * matches by node number.
 */
using GlobalTypes.Configurations.IVR;
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionExitPointerToNode : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ExitPointer)
            {
                // The parameter must be an IvrConfiguration with at least one step. The first node
                // with a matching NodeNumber wins, and null is returned when none matches or the
                // value is not an ExitPointer.
                foreach (var node in ((IvrConfiguration)parameter).steps[0].Nodes)
                {
                    if (((ExitPointer)value).OnSuccessPoint.NodeNumber == node.NodePoint.NodeNumber)
                        return node;
                }
            }
            return null;

        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

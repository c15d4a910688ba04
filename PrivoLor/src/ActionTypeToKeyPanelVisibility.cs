/*
 * WPF value converters for a scenario editing window, each used one-way or two-way in bindings.
 * The first maps an action type to the visibility of a key panel. The point-to-node converters
 * search the IvrNodeBase items of a ComboBox, passed as the binding parameter, for the node whose
 * node and step numbers both match a point, and on the way back either store the chosen node's
 * point in the ComboBox's selected node or pass it to ScenarioWindow. The instruction converters
 * read an action's exit instruction and write a new one into the action at the ListView's selected
 * index.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using GlobalTypes.IVR;

namespace PrivoLor
{
    //Converters for Scenario Window
    public class ActionTypeToKeyPanelVisibility : IValueConverter
    {
        /// <summary>
        /// Seven action kinds give Visible; any other enum value, and any value that is not an
        /// IvrActions (null included), gives Collapsed. For example, Dtmf shows the panel and
        /// values outside the list hide it.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IvrActions)
            {
                IvrActions input = (IvrActions)value;
                switch (input)
                {
                    case IvrActions.IncrementPaymentCounter:
                        return System.Windows.Visibility.Visible;
                    case IvrActions.Goto:
                        return System.Windows.Visibility.Visible;
                    case IvrActions.ChangeGreeting:
                        return System.Windows.Visibility.Visible;
                    case IvrActions.Dtmf:
                        return System.Windows.Visibility.Visible;
                    case IvrActions.Until:
                        return System.Windows.Visibility.Visible;
                    case IvrActions.Set:
                        return System.Windows.Visibility.Visible;
                    case IvrActions.SendIpc:
                        return System.Windows.Visibility.Visible;
                    default:
                        return System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The converter only works one way, so a binding that tries to write back gets
        /// NotSupportedException.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Links a node's success exit point to an entry in a node ComboBox.
    /// </summary>
    public class SuccessPointToNode : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IvrNodePoint)
            {
                // The parameter must be a ComboBox whose items are all IvrNodeBase, or the casts
                // throw InvalidCastException. A point with node 3 and step 1 matches a node at 3/1
                // but not one at 3/2, and the first match wins.
                foreach (var item in ((System.Windows.Controls.ComboBox)parameter).Items)
                {
                    IvrNodeBase node = (IvrNodeBase)item;
                    if (
                        (node.NodePoint.NodeNumber == ((IvrNodePoint)value).NodeNumber) &&
                        (node.NodePoint.StepNumber == ((IvrNodePoint)value).StepNumber)
                        )
                    {
                        return node;
                    }
                }
            }
            // A non-point value or a point with no matching item gives null, so the ComboBox shows
            // no selection.
            return null;
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The node whose exit pointer is changed is the parameter ComboBox's SelectedItem,
            // while value is the node chosen as the target.
            System.Windows.Controls.ComboBox origin = (System.Windows.Controls.ComboBox)parameter;
            object item = origin.SelectedItem;
            IvrNodeBase node = (IvrNodeBase)item;

            // With no selection, nothing is written and null is returned; with a null target, the
            // selected node keeps its current success point.
            if (item != null)
            {
                if (value != null)
                {
                    // Only the target's NodePoint is stored, so the link is kept by node and step
                    // numbers rather than by object.
                    node.NodeExitPointers.OnSuccessPoint = ((IvrNodeBase)value).NodePoint;
                }
            }
            // Returns the edited node, not the target node.
            return node;
        }
    }

    /// <summary>
    /// Same lookup and write-back as SuccessPointToNode, applied to the timer exit point.
    /// </summary>
    public class TimerPointToNode : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IvrNodePoint)
            {
                foreach (var item in ((System.Windows.Controls.ComboBox)parameter).Items)
                {
                    IvrNodeBase node = (IvrNodeBase)item;
                    if (
                        (node.NodePoint.NodeNumber == ((IvrNodePoint)value).NodeNumber) &&
                        (node.NodePoint.StepNumber == ((IvrNodePoint)value).StepNumber)
                        )
                    {
                        return node;
                    }
                }
            }
            return null;
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Controls.ComboBox origin = (System.Windows.Controls.ComboBox)parameter;
            object item = origin.SelectedItem;
            IvrNodeBase node = (IvrNodeBase)item;

            if (item != null)
            {
                if (value != null)
                {
                    // Sets the timer exit of the selected node; the other exit points stay as they
                    // are.
                    node.NodeExitPointers.OnTimerPoint = ((IvrNodeBase)value).NodePoint;
                }
            }
            return node;
        }
    }
    /// <summary>
    /// Same lookup and write-back as SuccessPointToNode, applied to the error exit point.
    /// </summary>
    public class ErrorPointToNode : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IvrNodePoint)
            {
                foreach (var item in ((System.Windows.Controls.ComboBox)parameter).Items)
                {
                    IvrNodeBase node = (IvrNodeBase)item;
                    if (
                        (node.NodePoint.NodeNumber == ((IvrNodePoint)value).NodeNumber) &&
                        (node.NodePoint.StepNumber == ((IvrNodePoint)value).StepNumber)
                        )
                    {
                        return node;
                    }
                }
            }
            return null;
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Controls.ComboBox origin = (System.Windows.Controls.ComboBox)parameter;
            object item = origin.SelectedItem;
            IvrNodeBase node = (IvrNodeBase)item;

            if (item != null)
            {
                if (value != null)
                {
                    // Sets the error exit of the selected node; the other exit points stay as they
                    // are.
                    node.NodeExitPointers.OnErrorPoint = ((IvrNodeBase)value).NodePoint;
                }
            }
            return node;
        }
    }


    /// <summary>
    /// Maps between an action's success exit instruction and the instruction shown in the editor.
    /// </summary>
    public class SuccessActionToInstruction : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction ivrAction = (IvrAction)value;
                return ivrAction.exitPointer.SuccessExitInstruction;
            }
            // Any value that is not an IvrAction, null included, shows NoInstruction.
            return ExitInstructions.NoInstruction;
            
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is System.Windows.Controls.ListView)
            {
                // Requires the ListView's ItemsSource to be an ObservableCollection<IvrAction>.
                // The new instruction is written into the item at SelectedIndex, so the list and
                // its source must be in the same order.
                System.Windows.Controls.ListView origin = (System.Windows.Controls.ListView)parameter;
                // Without a ListView parameter or a selection, nothing is written.
                if (origin.SelectedItem != null)
                {
                    int index = origin.SelectedIndex;
                    ((System.Collections.ObjectModel.ObservableCollection<IvrAction>)origin.ItemsSource)[index].exitPointer.SuccessExitInstruction = (ExitInstructions)value;
                }
            }

            return (IvrActions)value;
        }

    }

    /// <summary>
    /// Same as SuccessActionToInstruction, but for the timer exit instruction.
    /// </summary>
    public class TimerActionToInstruction : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction ivrAction = (IvrAction)value;
                return ivrAction.exitPointer.TimerExitInstruction;
            }
            return ExitInstructions.NoInstruction;

        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is System.Windows.Controls.ListView)
            {
                System.Windows.Controls.ListView origin = (System.Windows.Controls.ListView)parameter;
                if (origin.SelectedItem != null)
                {
                    // SelectedIndex picks the action in ItemsSource whose timer instruction is
                    // replaced.
                    int index = origin.SelectedIndex;
                    ((System.Collections.ObjectModel.ObservableCollection<IvrAction>)origin.ItemsSource)[index].exitPointer.TimerExitInstruction = (ExitInstructions)value;
                }
            }

            return (IvrActions)value;
        }

    }
    /// <summary>
    /// Same as SuccessActionToInstruction, but for the error exit instruction.
    /// </summary>
    public class ErrorActionToInstruction : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IvrAction)
            {
                IvrAction ivrAction = (IvrAction)value;
                return ivrAction.exitPointer.ErrorExitInstruction;
            }
            return ExitInstructions.NoInstruction;

        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is System.Windows.Controls.ListView)
            {
                System.Windows.Controls.ListView origin = (System.Windows.Controls.ListView)parameter;
                if (origin.SelectedItem != null)
                {
                    // SelectedIndex picks the action in ItemsSource whose error instruction is
                    // replaced.
                    int index = origin.SelectedIndex;
                    ((System.Collections.ObjectModel.ObservableCollection<IvrAction>)origin.ItemsSource)[index].exitPointer.ErrorExitInstruction = (ExitInstructions)value;
                }
            }

            return (IvrActions)value;
        }

    }

    /// <summary>
    /// Links an action's success exit point to a node in a ComboBox.
    /// </summary>
    public class SuccessActionExitPointToNode : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Convert from IvrActionExitPointer to IvrNodeBase
            if (value is IvrAction)
            {
                // The whole action is bound, and its exitPointer.OnSuccessPoint is matched on node
                // and step numbers against the ComboBox items.
                IvrAction action = (IvrAction)value;
                foreach (var item in ((System.Windows.Controls.ComboBox)parameter).Items)
                {
                    IvrNodeBase node = (IvrNodeBase)item;
                    if (
                        (node.NodePoint.NodeNumber == action.exitPointer.OnSuccessPoint.NodeNumber) &&
                        (node.NodePoint.StepNumber == action.exitPointer.OnSuccessPoint.StepNumber)
                        )
                    {
                        return node;
                    }
                }
            }

            // A non-action value or a point with no matching node gives null.
            return null;
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the node converters, nothing is written here; the chosen node goes to
            // ScenarioWindow.OnEventActionExitPointSet.
            IvrNodeBase node = (IvrNodeBase)value;

            if (value != null)
            {
                // 0 selects the success exit, while the timer and error variants pass 1 and 2; a
                // null choice skips the call.
                ScenarioWindow.OnEventActionExitPointSet(node, 0);
            }

            return node;

        }
    }

    /// <summary>
    /// Same as SuccessActionExitPointToNode, matching the action's OnTimerPoint.
    /// </summary>
    public class TimerActionExitPointToNode : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Convert from IvrActionExitPointer to IvrNodeBase
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                foreach (var item in ((System.Windows.Controls.ComboBox)parameter).Items)
                {
                    IvrNodeBase node = (IvrNodeBase)item;
                    if (
                        (node.NodePoint.NodeNumber == action.exitPointer.OnTimerPoint.NodeNumber) &&
                        (node.NodePoint.StepNumber == action.exitPointer.OnTimerPoint.StepNumber)
                        )
                    {
                        return node;
                    }
                }
            }

            return null;
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IvrNodeBase node = (IvrNodeBase)value;

            if (value != null)
            {
                // 1 selects the timer exit in ScenarioWindow's handler.
                ScenarioWindow.OnEventActionExitPointSet(node, 1);
            }

            return node;

        }
    }

    /// <summary>
    /// Same as SuccessActionExitPointToNode, matching the action's OnErrorPoint.
    /// </summary>
    public class ErrorActionExitPointToNode : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Convert from IvrActionExitPointer to IvrNodeBase
            if (value is IvrAction)
            {
                IvrAction action = (IvrAction)value;
                foreach (var item in ((System.Windows.Controls.ComboBox)parameter).Items)
                {
                    IvrNodeBase node = (IvrNodeBase)item;
                    if (
                        (node.NodePoint.NodeNumber == action.exitPointer.OnErrorPoint.NodeNumber) &&
                        (node.NodePoint.StepNumber == action.exitPointer.OnErrorPoint.StepNumber)
                        )
                    {
                        return node;
                    }
                }
            }

            return null;
        }
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IvrNodeBase node = (IvrNodeBase)value;

            if (value != null)
            {
                // 2 selects the error exit in ScenarioWindow's handler.
                ScenarioWindow.OnEventActionExitPointSet(node, 2);
            }

            return node;

        }
    }
}

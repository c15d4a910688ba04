/*
 * Two-way converter between an IvrAction's key settings and editable text, with a result that
 * depends on the action type. CollectTimeIn and CollectTimeOut show and set the single sequence
 * end key. PlayText clears its key sequence and shows nothing, and every other type shows and
 * replaces the whole action key sequence. ConvertBack checks the typed text and reports bad input
 * in a message box. It then writes to the item at the selected index of the ListView parameter,
 * whose ItemsSource must be an ObservableCollection<IvrAction>.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionToActionKeysString : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IvrAction)
            {
                string result = string.Empty;
                // Collect-time actions use sequenceEndKey rather than the key sequence, so only
                // that one key is shown.
                if (((IvrAction)value).actionType == IvrActions.CollectTimeIn || ((IvrAction)value).actionType == IvrActions.CollectTimeOut)
                {
                    return PhoneKeyConvertor.PhoneKeyToString(((IvrAction)value).sequenceEndKey);
                }
                else if(((IvrAction)value).actionType == IvrActions.PlayText)
                {
                    ((IvrAction)value).actionKeySequence.Clear();
                    // Convert itself empties the sequence of a PlayText action, so merely
                    // displaying such an action discards any keys it held.
                    return string.Empty;
                }
                else
                {
                    foreach (PhoneKey key in ((IvrAction)value).actionKeySequence)
                    {
                        result += PhoneKeyConvertor.PhoneKeyToString(key) + ",";
                    }

                    return result.TrimEnd(',');
                }
            }
            else
                return string.Empty;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string keys = value.ToString();
            // Text without commas that is not a lone Hash or Star is split into single characters.
            // "12#" becomes "1,2,#" here and "1,2,Hash" after the next step.
            if (!keys.Contains(",") && keys != "Hash" && keys != "Star")
            {
                string nKeys = string.Empty;
                for (int i = 0; i < keys.Length; i++)
                {
                    nKeys += keys[i].ToString() + ",";
                }
                keys = nKeys.TrimEnd(',');
            }
            // Symbols become enum names, so "*" and "#" can parse as PhoneKey members.
            keys = keys.Replace("*", "Star").Replace("#", "Hash");
            List<PhoneKey> actionKeys = new List<PhoneKey>();
            foreach (var key in keys.Split(','))
            {
                PhoneKey phoneKey;
                if (Enum.TryParse(key, out phoneKey))
                {
                    // Values of 16 and up are refused, as are unparsable entries. Keys parsed
                    // before the bad entry are returned but not written to the action, because the
                    // method leaves before the ListView step.
                    if ((int)phoneKey >= 16)
                    {
                        MessageBox.Show("Incorrect keys!");
                        return actionKeys;
                    }
                    actionKeys.Add(phoneKey);
                }
                else
                {
                    MessageBox.Show("Incorrect keys!");
                    return actionKeys;
                }
            }

            // The parameter is cast directly, so it must be a ListView. The selected index picks
            // the ObservableCollection item that is changed.
            ListView lv = (ListView)parameter;
            if (lv.SelectedItem != null)
            {
                int index = lv.SelectedIndex;
                // Collect-time actions keep only the first parsed key as sequenceEndKey, or
                // PhoneKey.None when the text gave none. If two keys are typed, the second is
                // ignored.
                if (((IvrAction)lv.SelectedItem).actionType == IvrActions.CollectTimeIn || ((IvrAction)lv.SelectedItem).actionType == IvrActions.CollectTimeOut)
                {
                    (((ObservableCollection<IvrAction>)lv.ItemsSource)[index]).sequenceEndKey = actionKeys.Count > 0 ? actionKeys[0] : PhoneKey.None;
                }
                else if (((IvrAction)lv.SelectedItem).actionType == IvrActions.PlayText)
                {
                    (((ObservableCollection<IvrAction>)lv.ItemsSource)[index]).actionKeySequence.Clear();
                    // PlayText holds no keys, so both the stored sequence and the returned list
                    // are emptied.
                    actionKeys.Clear();
                }
                else
                {
                    (((ObservableCollection<IvrAction>)lv.ItemsSource)[index]).actionKeySequence = actionKeys;
                }
            }
            // In the default branch the returned list is the same instance that was assigned to
            // actionKeySequence.
            return actionKeys;
        }
    }
}

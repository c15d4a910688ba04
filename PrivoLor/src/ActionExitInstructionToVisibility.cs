/*
 * One-way WPF converter that shows an element only when an exit instruction is Menu and collapses
 * it otherwise. The instruction may arrive as an ExitInstructions value or as its member name in a
 * string.
 */
using GlobalTypes.IVR;
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace PrivoLor
{
    public class ActionExitInstructionToVisibility : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Continue is the fallback, so null or any other value type ends up Collapsed.
            ExitInstructions exit = ExitInstructions.Continue;

            if(value is string)
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for a string that
                // names no member, so the binding must supply exact member names.
                exit = (ExitInstructions)Enum.Parse(typeof(ExitInstructions), value.ToString());
            }

            if (value is ExitInstructions)
            {
                exit = (ExitInstructions)value;
            }


            switch (exit)
            {
                case ExitInstructions.Menu:
                    return Visibility.Visible;

                default:
                    return Visibility.Collapsed;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must stay one-way, because ConvertBack always throws.
            throw new NotImplementedException();
        }
    }
}

using System;

namespace LaNet.Utilits
{
    /// <summary>
    /// Event arguments carrying one value (e.g. the new CultureInfo of a language change).
    /// </summary>
    public class ExtendedEventArgs : EventArgs
    {
        public object Value { get; }

        public ExtendedEventArgs(object value)
        {
            Value = value;
        }
    }
}

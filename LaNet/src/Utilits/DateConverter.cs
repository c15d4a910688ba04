using System;

namespace LaNet.Utilits
{
    public static class DateConverter
    {
        /// <summary>
        /// The integration server sends its time as the hex text of DateTime.Ticks.
        /// </summary>
        public static DateTime ConvertFromHexString(string hex)
        {
            return new DateTime(Convert.ToInt64(hex, 16));
        }
    }
}

using System;
using System.Reflection;

namespace GlobalTypes
{
    public static class EnumNames
    {
        /// <summary>
        /// The first declared name of an enum value. A value with several names (the parts' other
        /// names for one state) prints as whichever name the runtime picks; this one is the plain
        /// name that reports, the console and the wire show.
        /// </summary>
        public static string PlainName(this Enum value)
        {
            foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.GetValue(null).Equals(value)) return field.Name;
            }
            return value.ToString();
        }
    }
}

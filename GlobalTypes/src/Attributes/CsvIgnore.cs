using System;

namespace GlobalTypes.Attributes
{
    /// <summary>
    /// Marks a property that the CSV header and export leave out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CsvIgnore : Attribute
    {
    }
}

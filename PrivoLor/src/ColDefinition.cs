/*
 * Holds one column's id, current and pre-hide widths, visibility and position index.
 */
namespace PrivoLor
{
    public class ColDefinition
    {
        public string ColumnId { get; set; }
        public double Width { get; set; }
        public bool Show { get; set; }
        public double WidthBeforeHide { get; set; }
        public int CurrentIndex { get; set; }

    }
}

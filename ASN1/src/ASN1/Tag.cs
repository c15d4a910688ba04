/*
 * Immutable identifier of an element: its class, form and tag number, set once by the constructor.
 */
using System;

namespace ASN1
{
    [Serializable()]
    public class Tag
    {
        public TagClass TagClass { get; private set; }
        public TagForm TagForm { get; private set; }
        public int TagValue { get; private set; }

        public Tag(TagClass tagClass, TagForm tagForm, int tag)
        {
            this.TagClass = tagClass;
            this.TagForm = tagForm;
            this.TagValue = tag;
        }
    }
}

/*
 * Adds IXmlSerializable to Dictionary so XmlSerializer writes each entry as an item element
 * holding a key and a value element, each filled by an XmlSerializer made per call for TKey or
 * TValue; ReadXml reverses WriteXml and adds entries on top of whatever the dictionary already
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace LaNet.ExtendedTypes
{
    /// <summary>
    /// A Dictionary that XmlSerializer can write and read (it sits in settings.xml) as
    /// &lt;item&gt;&lt;key&gt;…&lt;/key&gt;&lt;value&gt;…&lt;/value&gt;&lt;/item&gt; elements. Json.NET sees an ordinary dictionary.
    /// </summary>
    [Serializable]
    [XmlRoot("dictionary")]
    public class DictionaryX<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public DictionaryX()
        {
        }

        /// <summary>
        /// The Dictionary base restores itself through ISerializable, so runtime (binary)
        /// deserialization of a DictionaryX needs this constructor.
        /// </summary>
        protected DictionaryX(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public XmlSchema GetSchema()
        {
            // IXmlSerializable expects null here; no schema is supplied.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // Recorded before Read: for an empty element such as <dictionary/> there is no end
            // tag, so Read steps past the whole element and a later ReadEndElement would fail.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            reader.MoveToContent();
            // Reads items until the dictionary's own end tag; MoveToContent at the loop's end
            // skips whitespace between items.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // The indexer is used, so a key that appears twice keeps its last value instead of
                // throwing as Add would.
                this[key] = value;
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // No outer element is written here; XmlSerializer writes the dictionary element around
            // this content itself.
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                // Writes a complete root element for the key, e.g. a string key becomes
                // <string>abc</string> inside <key>.
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}

using System.Xml;

namespace LaNet.XmlUtils
{
    /// <summary>
    /// Reads the XML messages that xmlBuilder writes.
    /// </summary>
    public class xmlParser
    {
        public XmlDocument doc;

        public xmlParser(string xml)
        {
            doc = new XmlDocument();
            doc.LoadXml(xml);
        }

        /// <summary>
        /// Inner text of the first element named node (with attr1="value1" when given), or of its
        /// first descendant named child (with attr2="value2" when given); null when not found.
        /// </summary>
        public static string FindNode(XmlDocument doc, string node, string attr1 = null, string value1 = null,
                                      string child = null, string attr2 = null, string value2 = null)
        {
            XmlElement found = FindElement(doc, node, attr1, value1);
            if (found != null && child != null)
                found = FindElement(found.GetElementsByTagName(child), attr2, value2);
            return found == null ? null : found.InnerText;
        }

        internal static XmlElement FindElement(XmlDocument doc, string name, string attr, string value)
        {
            return FindElement(doc.GetElementsByTagName(name), attr, value);
        }

        private static XmlElement FindElement(XmlNodeList list, string attr, string value)
        {
            foreach (XmlNode n in list)
            {
                XmlElement e = n as XmlElement;
                if (e == null) continue;
                if (attr == null || e.GetAttribute(attr) == (value ?? string.Empty))
                    return e;
            }
            return null;
        }
    }
}

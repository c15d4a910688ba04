using System.Xml;

namespace LaNet.XmlUtils
{
    /// <summary>
    /// Builds the XML messages of the integration server protocol:
    /// &lt;MESSAGE&gt;&lt;CTG&gt;ctg&lt;/CTG&gt;&lt;PARENT&gt;&lt;NODE&gt;text&lt;/NODE&gt;…&lt;/PARENT&gt;…&lt;/MESSAGE&gt;.
    /// </summary>
    public static class xmlBuilder
    {
        public const string RootName = "MESSAGE";

        public static XmlDocument SetupBaseDoc(string ctg)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement(RootName);
            doc.AppendChild(root);
            XmlElement ctgNode = doc.CreateElement("CTG");
            ctgNode.InnerText = ctg;
            root.AppendChild(ctgNode);
            return doc;
        }

        /// <summary>
        /// Adds &lt;node nodeAttr="nodeAttrValue"&gt;text&lt;/node&gt; to the first element named parent (with
        /// parentAttr="parentAttrValue" when given). A missing parent is created under grandParent,
        /// or under the root when grandParent is null or not found.
        /// </summary>
        public static void AddNode(XmlDocument doc, string parent, string parentAttr, string parentAttrValue, string grandParent,
                                   string node, string nodeAttr, string nodeAttrValue, string text)
        {
            XmlElement parentNode = xmlParser.FindElement(doc, parent, parentAttr, parentAttrValue);
            if (parentNode == null)
            {
                XmlElement holder = grandParent == null ? null : xmlParser.FindElement(doc, grandParent, null, null);
                if (holder == null) holder = doc.DocumentElement;
                parentNode = doc.CreateElement(parent);
                if (parentAttr != null) parentNode.SetAttribute(parentAttr, parentAttrValue ?? string.Empty);
                holder.AppendChild(parentNode);
            }
            XmlElement newNode = doc.CreateElement(node);
            if (nodeAttr != null) newNode.SetAttribute(nodeAttr, nodeAttrValue ?? string.Empty);
            if (text != null) newNode.InnerText = text;
            parentNode.AppendChild(newNode);
        }
    }
}

using System;
using System.Configuration;
using System.Xml;

namespace CallManager.Signaling
{
    /// <summary>
    /// The "sipsoftphone" section of the application configuration file. Its "sipsockets" node,
    /// when present, lists the SIP channels to open instead of the computed UDP port.
    /// </summary>
    public class SIPSoftPhoneState : IConfigurationSectionHandler
    {
        private const string SIPSOFTPHONE_CONFIGNODE_NAME = "sipsoftphone";
        private const string SIPSOCKETS_CONFIGNODE_NAME = "sipsockets";

        /// <summary>
        /// Null when the configuration file has no such section or node.
        /// </summary>
        public static readonly XmlNode SIPSocketsNode;

        static SIPSoftPhoneState()
        {
            try
            {
                XmlNode section = ConfigurationManager.GetSection(SIPSOFTPHONE_CONFIGNODE_NAME) as XmlNode;
                if (section != null)
                {
                    SIPSocketsNode = section.SelectSingleNode(SIPSOCKETS_CONFIGNODE_NAME);
                }
            }
            catch (ConfigurationErrorsException)
            {
                SIPSocketsNode = null;
            }
        }

        public object Create(object parent, object context, XmlNode configSection)
        {
            return configSection;
        }
    }
}

/*
 * Builds outgoing XML requests and writes them to the shared server connection. One overload
 * assembles a new document from a category and command, adding fields for task finalisation or
 * queue updates. The other sends a caller-built document, first adding a table name for
 * UPDATE_TABLE. The connection is static, so every instance sends through the most recently
 * supplied one, and a message is silently skipped while no connection is set.
 */
using System.Xml;
using LaNet.TCP;

namespace SyroNix.Connector
{
    class RequestTransmitter
    {
        Core core;
        private static BralerioAppsSyncClient tcpClient { get; set; }

        public RequestTransmitter(BralerioAppsSyncClient _tcpClient, Core core_param)
        {
            tcpClient = _tcpClient;
            core = core_param;
        }

        public void UpdateTcpClient(BralerioAppsSyncClient updatedTcpClient)
        {
            tcpClient = updatedTcpClient;
        }

        /// <summary>
        /// The ctg value names both the document root and the parent of COMMAND; request values
        /// other than the two handled cases send COMMAND alone.
        /// </summary>
        public void SendRequest(string ctg, string request, string parm, string parm2, string content, int cause_int)
        {
            XmlDocument doc = LaNet.XmlUtils.xmlBuilder.SetupBaseDoc(ctg);
            LaNet.XmlUtils.xmlBuilder.AddNode(doc, ctg, null, null, null, "COMMAND", null, null, request);

            switch (request)
            {
                case "FINALIZE_TASK":
                    LaNet.XmlUtils.xmlBuilder.AddNode(doc, request, null, null, null, "TABLE", null, null, "tasks");
                    LaNet.XmlUtils.xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null, "VALUE", null, null, parm);
                    // The content argument carries the IN_QUEUE value here, and parm2 the cause
                    // text.
                    LaNet.XmlUtils.xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null, "IN_QUEUE", null, null, content);
                    LaNet.XmlUtils.xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null, "CAUSE", null, null, parm2);
                    LaNet.XmlUtils.xmlBuilder.AddNode(doc, "FINALIZE_TASK", null, null, null, "CAUSE_INT", null, null, cause_int.ToString());
                    break;
                case "UPDATE_TASKS_QUEUES":
                    LaNet.XmlUtils.xmlBuilder.AddNode(doc, "UPDATE_TASKS_QUEUES", null, null, null, "OLD_VALUE", null, null, parm);
                    LaNet.XmlUtils.xmlBuilder.AddNode(doc, "UPDATE_TASKS_QUEUES", null, null, null, "NEW_VALUE", null, null, parm2);
                    break;

            }
            if (tcpClient != null) tcpClient.Send(doc.OuterXml, false, true);
        }

        /// <summary>
        /// The caller's document is modified in place for UPDATE_TABLE, with TABLE_NAME placed
        /// under the node named by request; INTEGRATION and other categories are sent unchanged.
        /// </summary>
        public void SendRequest(string ctg, string request, string parm, XmlDocument content)
        {
            switch(ctg)
            {
                case "INTEGRATION":
                    break;
                case "UPDATE_TABLE":
                    LaNet.XmlUtils.xmlBuilder.AddNode(content, request, null, null, null, "TABLE_NAME", null, null, parm);
                    break;

            }
            if (tcpClient != null) tcpClient.Send(content.OuterXml, false, false);
        }

    }
}

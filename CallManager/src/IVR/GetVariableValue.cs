/*
 * Runs the first selected value-lookup method of an IVR action as soon as the object is built. For
 * the in-queue number method, it asks a global handler for a queue position and stores it on the
 * action. It then reports success to the node's completion handler and unsubscribes. The file,
 * play point and HTTP request methods only load their XML config file into MethodConfig and raise
 * no event.
 */
using GlobalTypes;
using GlobalTypes.IVR;
using System.Linq;
using System.IO;
using System.Xml;

namespace CallManager.IVR
{
    public class GetVariableValue
    {
        #region public properties
        public string LocalVariableValue { get; set; }
        /// <summary>
        /// Stays null unless one of the config-file methods found and loaded its file.
        /// </summary>
        private XmlDocument MethodConfig { get; set; }
        #endregion

        #region public events
        public event GetVariableComplitedHandler EventGetVariableComplited;
        #endregion

        #region constructor decodes selected Method ID and perform my method
        public GetVariableValue(IvrNode node, IvrAction action)
        {
            // Subscribed before the switch so the queue-number branch can report back to this node
            // synchronously.
            EventGetVariableComplited += new GetVariableComplitedHandler(node.GetVariableCompleted);

            // perform my method
            Method selectedMethod = action.GetVariableMethods.AsEnumerable().Where(m => m.IsSelected).FirstOrDefault();
            switch (selectedMethod.MethodID)
            {
                case Methods.GetInQueueNumberValue:
                    // The second argument appends the first SIP connection key to the callee
                    // phone, so phone "100" with key "acc1" gives "100acc1".
                    int waitQueueNumber = GlobalEvents.On_EventGetInQueueNumberRequest(node.ivr.call.TransferDestination, node.ivr.call.Phone + node.ivr.callManager.sipClient.sipConnections.Keys.First());
                    // A queue position of 3 becomes "N3".
                    action.ActionVariableValue = "N" + waitQueueNumber.ToString();

                    EventGetVariableComplited?.Invoke(ExitModes.OnSuccess, action);
                    // Removing the handler right after the single invoke keeps this instance from
                    // reporting to the node again.
                    EventGetVariableComplited -= new GetVariableComplitedHandler(node.GetVariableCompleted);
                    break;

                case Methods.GetFileValue:
                    // Loading is skipped when the path is empty or missing, leaving MethodConfig
                    // null.
                    if (!string.IsNullOrEmpty(selectedMethod.MethodConfigFile) && File.Exists(selectedMethod.MethodConfigFile))
                    {
                        MethodConfig = new XmlDocument();
                        MethodConfig.Load(selectedMethod.MethodConfigFile);
                    }

                    break;

                case Methods.GetPlayPointValue:
                    if (!string.IsNullOrEmpty(selectedMethod.MethodConfigFile) && File.Exists(selectedMethod.MethodConfigFile))
                    {
                        MethodConfig = new XmlDocument();
                        MethodConfig.Load(selectedMethod.MethodConfigFile);
                    }

                    break;

                case Methods.GetHTTPRequestValue:
                    if (!string.IsNullOrEmpty(selectedMethod.MethodConfigFile) && File.Exists(selectedMethod.MethodConfigFile))
                    {
                        MethodConfig = new XmlDocument();
                        MethodConfig.Load(selectedMethod.MethodConfigFile);
                    }

                    break;
            }
        }
        #endregion
    }
}

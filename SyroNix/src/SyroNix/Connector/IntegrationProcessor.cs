/*
 * Routes call synchronization packets from the server to the matching call manager. Process looks
 * for three payload nodes and picks the first non-empty one in a fixed order. It deserializes that
 * node's text into a SynchroData object and hands it to the synchroDataProvider of the first
 * active call manager whose AccountID matches. The provider handler it calls depends on which kind
 * of packet arrived.
 */
using CallManager;
using GlobalTypes;
using AppData = GlobalTypes.AppData;
using Log = GlobalTypes.Log;
using BinaryObjectSerialization = GlobalTypes.Configurations.BinaryObjectSerialization;
using LaNet.TCP.TcpConsole;
using LaNet.Utilits;
using LaNet.XmlUtils;
using System;
using System.Linq;
using System.Xml;

namespace SyroNix.Connector
{
    /// <summary>
    /// Обработчик пакетов синхронизации данных вызова, получаемых с сервера
    /// </summary>
    public class IntegrationProcessor
    {
        /// <summary>
        /// Shared service core; it supplies the active call managers to search and the settings
        /// that decide whether to log.
        /// </summary>
        private Core core;

        /// <summary>
        /// Обработчик пакетов синхронизации данных вызова, получаемых с сервера
        /// </summary>
        /// <param name="core">Ядро сервиса с методами-обработчиками перехваченных событий</param>
        public IntegrationProcessor(Core core)
        {
            this.core = core;
        }

        /// <summary>
        /// Обработка пакета синхронизации данных вызова от сервера
        /// </summary>
        /// <param name="messReceived">Текст полученного сообщения</param>
        public void Process(XmlDocument messReceived)
        {
            // All three node texts are read before branching, and the if/else chain then gives
            // priority to the request acknowledgement, then originated, then established, so a
            // message carrying several of them is handled only by the first.
            string cmdReceived = xmlParser.FindNode(messReceived, "CALL_SYNCHRO_DATA_REQUEST_ACK", null, null, null, null, null);
            string cmdReceived2 = xmlParser.FindNode(messReceived, "CALL_SYNCHRO_DATA_ORIGINATED", null, null, null, null, null);
            string cmdReceived3 = xmlParser.FindNode(messReceived, "CALL_SYNCHRO_DATA_ESTABLISHED", null, null, null, null, null);


            if (!string.IsNullOrEmpty(cmdReceived))
            {
                object synchroDataObj = null;
                // The deserializer fills synchroDataObj through the ref argument; the cast on the
                // next line throws InvalidCastException if the result is of another type.
                BinaryObjectSerialization.Deserialization(cmdReceived, ref synchroDataObj);
                LaNet.Integration.SynchroData synchroData = (LaNet.Integration.SynchroData)synchroDataObj;

                foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                {
                    // Because of the break, only the first manager with the same AccountID
                    // receives the packet; if none matches, the packet is dropped without any log
                    // line.
                    if (synchroData.AccountID == cm.AccountID)
                    {
                        // Logs when verbosity exceeds 2 even with the INTEGRATION category off, or
                        // at any level when that category is registered.
                        if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(Log.LogCategory.INTEGRATION))
                            TcpConsole.WriteLine("Synchro data request ack received.  Call ID: " + synchroData.CallID.ToString());

                        cm.synchroDataProvider.OnEventCallDataRequestAck(synchroData);
                        break;
                    }
                }

            }
            else if (!string.IsNullOrEmpty(cmdReceived2))
            {
                object synchroDataObj = null;
                BinaryObjectSerialization.Deserialization(cmdReceived2, ref synchroDataObj);
                LaNet.Integration.SynchroData synchroData = (LaNet.Integration.SynchroData)synchroDataObj;


                foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                {
                    if (synchroData.AccountID == cm.AccountID)
                    {
                        if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(Log.LogCategory.INTEGRATION))
                            TcpConsole.WriteLine("Synchro data originated received. Call ID: " + synchroData.CallID.ToString());

                        // Same matching as the acknowledgement branch, but the provider's
                        // originated handler is called.
                        cm.synchroDataProvider.OnEventOriginated(synchroData);
                        break;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(cmdReceived3))
            {
                object synchroDataObj = null;
                BinaryObjectSerialization.Deserialization(cmdReceived3, ref synchroDataObj);
                LaNet.Integration.SynchroData synchroData = (LaNet.Integration.SynchroData)synchroDataObj;

                foreach (CallManager.CallManager cm in core.ActiveCallManagers)
                {
                    if (synchroData.AccountID == cm.AccountID)
                    {
                        if (core.settings.LogLevel > 2 || AppData.RegistrationData.LogCategories.Contains(Log.LogCategory.INTEGRATION))
                            TcpConsole.WriteLine("Synchro data established state received.");

                        // Established state goes to the provider's established handler after the
                        // same AccountID match.
                        cm.synchroDataProvider.OnEventEstablished(synchroData);
                        break;
                    }
                }
            }

        }
    }
}

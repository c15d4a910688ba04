/*
 * Parses each incoming XML message, dispatches it by its CTG value, and runs the login handshake
 * with the server. A PLSLOGIN setup command records the socket identity, then either answers with
 * credentials or reports a rejection. LOGIN_APPROVED and LOGIN_REFUSED fill the shared GeneralData
 * and raise LoginResultEvent. HEARTBEAT and INTEGRATION messages are handed to the processors held
 * by Core. The connection, data and Core references are static, so all instances and the static
 * reply method use whichever were supplied last.
 */
using System;
using System.Xml;
using LaNet.TCP;
using LaNet.PROTOCOL;
using System.Globalization;

namespace SyroNix.Connector
{

    class MessageReceiver
    {

        /// <summary>
        /// Static, so constructing another MessageReceiver replaces these references for every
        /// existing instance as well.
        /// </summary>
        static Core core;
        static BralerioAppsSyncClient tcpClient { get; set; }

        static GeneralData gd;

        public MessageReceiver(BralerioAppsSyncClient _tcpClient, GeneralData _gd, Core _core)
        {
            core = _core;
            tcpClient = _tcpClient;
            gd = _gd;
        }

        /// <summary>
        /// Writes the same static field as SetTcpClientTo, so later replies from any instance go
        /// through the new connection.
        /// </summary>
        public void UpdateTcpClient(BralerioAppsSyncClient updatedTcpClient)
        {
            tcpClient = updatedTcpClient;
        }


        /*********************** Receiving messages section ***********************/

        public void V2_ReceivedMessProcessing(string rvdMess)
        {
            XmlDocument doc = new XmlDocument();
            // LoadXml throws XmlException on malformed input, and nothing here catches it, so it
            // reaches the caller.
            doc.LoadXml(rvdMess);

            string sCTG = LaNet.XmlUtils.xmlParser.FindNode(doc, "CTG");
            string protocol = LaNet.XmlUtils.xmlParser.FindNode(doc, "PROTOCOL");
            LaNet.XmlUtils.xmlParser xmlDoc;
            if (protocol == null)
            {
                xmlDoc = new LaNet.XmlUtils.xmlParser(rvdMess);
            }
            //--------------------------------------------------------
            switch (sCTG)
            {
                case "SETUP":
                    string cmd = LaNet.XmlUtils.xmlParser.FindNode(doc, "COMMAND"); ;
                    switch (cmd)
                    {
                        case "PLSLOGIN":
                            string check = LaNet.XmlUtils.xmlParser.FindNode(doc, "SETUP", null, null, "CHECK");
                            string state = LaNet.XmlUtils.xmlParser.FindNode(doc, "SETUP", null, null, "CSTA_STATUS");
                            string socket_id = LaNet.XmlUtils.xmlParser.FindNode(doc, "SETUP", null, null, "SOCKET_ID");
                            // The socket id is stored so LoginApproved can later match
                            // CONNECTION_NAME against it; if it is absent, the previous value
                            // stays.
                            if (!string.IsNullOrEmpty(socket_id))
                            {
                                gd.myConnectionName = socket_id;
                                gd.localEndpoint = tcpClient.socket.LocalEndPoint.ToString();
                            }
                            // Any status other than the exact string "ready", including a missing
                            // one, rejects the login with the fixed message instead of replying.
                            if (state != "ready")
                            {
                                LoginRejected(doc, gd, "Server is collecting data from PBX...");
                                break;
                            }
                            MakeLoginReply(gd.login, gd.psw, gd.clientType, check, gd);
                            break;
                        case "LOGIN_APPROVED":
                            LoginApproved(doc, gd);
                            break;
                        case "LOGIN_REFUSED":
                            LoginRejected(doc, gd, null);
                            break;
                    }
                    break;
                case "HEARTBEAT":
                    core.heartbeatProcessor.Process(doc);
                    break;
                case "NOTIFICATION":
                    break;
                case "INTEGRATION":
                    core.integrationProcessor.Process(doc);
                    break;
                default:
                    break;
            }
        }

        public static void SetTcpClientTo(BralerioAppsSyncClient _tcpClient)
        {
            tcpClient = _tcpClient;
        }

        /// <summary>
        /// Builds the SETUP/PLSLOGIN reply, answering the server's CHECK challenge alongside the
        /// credentials, and sends it only when a connection is set.
        /// </summary>
        private static void MakeLoginReply(string login, string psw, string clientType, string sCheck, GeneralData gd)
        {
            XmlDocument doc = LaNet.XmlUtils.xmlBuilder.SetupBaseDoc("SETUP");

            LaNet.XmlUtils.xmlBuilder.AddNode(doc, "SETUP", null, null, null, "COMMAND", null, null, "PLSLOGIN");
            LaNet.XmlUtils.xmlBuilder.AddNode(doc, "PLSLOGIN_ACK", null, null, null, "LOGIN_NAME", null, null, gd.login);
            LaNet.XmlUtils.xmlBuilder.AddNode(doc, "PLSLOGIN_ACK", null, null, null, "LOGIN_PSW", null, null, LaNet.Utilits.EnrMD5.Result(gd.psw));
            LaNet.XmlUtils.xmlBuilder.AddNode(doc, "PLSLOGIN_ACK", null, null, null, "CLIENT_TYPE", null, null, clientType);
            // The challenge is parsed, negated and passed to EnrMD5.Result; for example "12345"
            // becomes -12345, so the string "-12345" is what gets processed. Non-numeric text
            // throws FormatException.
            LaNet.XmlUtils.xmlBuilder.AddNode(doc, "PLSLOGIN_ACK", null, null, null, "CHECK", null, null, LaNet.Utilits.EnrMD5.Result(((Convert.ToInt64(sCheck) * (-1))).ToString()));

            if (tcpClient != null) tcpClient.Send(doc.OuterXml, false, true);
        }

        public void LoginApproved(XmlDocument doc, GeneralData gd)
        {
            string login_approved = LaNet.XmlUtils.xmlParser.FindNode(doc, "LOGIN_APPROVED");
            string connectionName = LaNet.XmlUtils.xmlParser.FindNode(doc, "CONNECTION_NAME");
            // An approval whose CONNECTION_NAME differs from the id stored at PLSLOGIN is dropped
            // silently: no state changes and no event fires.
            if (connectionName != gd.myConnectionName)
            {
                return;
            }
            gd.clientNick = LaNet.XmlUtils.xmlParser.FindNode(doc, "USER_NICK");
            // Convert.ToInt64 throws on non-numeric text, so a malformed USER_RID or USER_DBID
            // stops the approval before startJob is set.
            gd.rid = Convert.ToInt64(LaNet.XmlUtils.xmlParser.FindNode(doc, "USER_RID"));
            gd.clientExt = LaNet.XmlUtils.xmlParser.FindNode(doc, "USER_EXT");
            gd.dbID = Convert.ToInt64(LaNet.XmlUtils.xmlParser.FindNode(doc, "USER_DBID"));
            gd.loCallControll = LaNet.XmlUtils.xmlParser.FindNode(doc, "CALL_CONTROLL");
            string dtFormatString = LaNet.XmlUtils.xmlParser.FindNode(doc, "HEARTBEAT_ACK", null, null, "SERVER_DATETIME_FORMAT");

            // A serialized server date format replaces Core.dtFormatInfo; without one the current
            // culture's format is used, so Core.dtFormatInfo is always assigned here.
            if (!string.IsNullOrEmpty(dtFormatString))
            {
                object temp = new System.Globalization.DateTimeFormatInfo();
                GlobalTypes.Configurations.BinaryObjectSerialization.Deserialization(LaNet.XmlUtils.xmlParser.FindNode(doc, "HEARTBEAT_ACK", null, null, "SERVER_DATETIME_FORMAT"), ref temp);
                Core.dtFormatInfo = (System.Globalization.DateTimeFormatInfo)temp;
            } else
            {
                Core.dtFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
            }

            // Set only after all fields are filled, so subscribers see a complete GeneralData.
            gd.startJob = true;
            if (LoginResultEvent != null) LoginResultEvent(gd);
        }

        /// <summary>
        /// With no cause supplied, the text of the LOGIN_REFUSED node is used; clearing autoLogin
        /// as well as startJob reports the failure through the same event as success.
        /// </summary>
        private void LoginRejected(XmlDocument doc, GeneralData gd, string sRefuse)
        {
            if (string.IsNullOrEmpty(sRefuse)) sRefuse = LaNet.XmlUtils.xmlParser.FindNode(doc, "LOGIN_REFUSED");
            gd.startJob = false;
            gd.autoLogin = false;
            gd.rejectCause = sRefuse;
            if (LoginResultEvent != null) LoginResultEvent(gd);
        }

        public event LoginResultHandler LoginResultEvent;
    }
}

using CallManager;
using GlobalTypes;
using LaNet.TCP.TcpConsole;
using LaNet.Utilits;
using LaNet.XmlUtils;
using System;
using System.Xml;

namespace SyroNix.Connector
{
    /// <summary>
    /// Обработчик подтверждения пакета "я жив" с сервера - определение режима соединения
    /// </summary>
    public class HeartbeatProcessor
    {
        private Core core;

        /// <summary>
        /// Обработчик подтверждения пакета "я жив" с сервера - определение режима соединения
        /// </summary>
        /// <param name="core">Ядро сервиса с методами-обработчиками перехваченных событий</param>
        public HeartbeatProcessor(Core core)
        {
            this.core = core;
        }

        /// <summary>
        /// Обработка ответного пакета "я жив" от авторитарного сервера
        /// </summary>
        /// <param name="messReceived">Текст ответного сообщения "я жив"</param>
        public void Process(XmlDocument messReceived)
        {
            // The server time arrives as hex text in the SERVER_TIME_HEX field of the
            // HEARTBEAT_ACK node.
            string serverTimeHex = xmlParser.FindNode(messReceived, "HEARTBEAT_ACK", null, null, "SERVER_TIME_HEX", null, null);
            DateTime serverTime = DateConverter.ConvertFromHexString(serverTimeHex);
             
            // Only the server time reaches the core; nothing else in the acknowledgement is read
            // here.
            core.On_EvtHeartbeat(DateTime.Parse(serverTime.ToString()));
        }
    }
}

/*
 * Implements the logger by writing each message to the console, expanding the format string with
 * its arguments.
 */
using System;
using log4net;

namespace WebSockets.Server
{
    public class WebSocketLogger : IWebSocketLogger
    {
        public void Information(Type type, string format, params object[] args)
        {
            // Exceptions from formatting or writing are swallowed here, such as a bad placeholder,
            // so Information never throws; Warning and Error have no such guard.
            try
            {
                Console.WriteLine(format, args);
            }
            catch (Exception)
            {
            }
        }

        public void Warning(Type type, string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void Error(Type type, string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public void Error(Type type, Exception exception)
        {
            // Writes the message and stack trace, joined by CRLF.
            Console.WriteLine(exception.Message + "\r\n" + exception.StackTrace);
        }
    }
}

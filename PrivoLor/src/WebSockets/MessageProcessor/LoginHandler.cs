/*
 * Builds a login message from the stored connection settings, serializes it to JSON and sends it
 * over a WebSocket that is passed in from outside.
 */
using GlobalTypes.Interaction;
using Newtonsoft.Json;
using PrivoLor.Data;
using WebSocketSharp;
using LaNet.Utilits;

namespace PrivoLor.WebSockets.MessageProcessor
{
    class LoginHandler
    {
        private WebSocket ws;
        private ConnectionArgs connectionArgs;

        public LoginHandler(ConnectionArgs connectionArgs, WebSocket ws)
        {
            this.ws = ws;
            this.connectionArgs = connectionArgs;
        }

        /// <summary>
        /// data becomes the ENDPOIINT field, and the socket must already be open for Send to
        /// deliver the message.
        /// </summary>
        public void Login(string data)
        {
            // SCHECK hashes the negated rnd. For rnd 12345, the string "-12345" is what gets
            // hashed, so rnd must convert to a 64-bit integer.
            Jlogin jlogin = new Jlogin
            {
                Header = Jheaders.LOGIN,
                SELECTEDLOGIN = connectionArgs.SelectedLogin,
                PASSWORD = EnrMD5.Result(connectionArgs.Password),
                SCHECK = EnrMD5.Result((System.Convert.ToInt64(connectionArgs.rnd) * -1).ToString()),
                ENDPOIINT = data,
                CLIENTTYPE = "PRIVOLOR"
            };
            var serializedObject = JsonConvert.SerializeObject(jlogin);
            ws.Send(serializedObject);
        }
    }
}

/*
 * Carries one server connection's settings as plain get/set properties with no checks; the port is
 * held as a string, so callers parse it themselves.
 */
namespace PrivoLor.Data
{
    public class ConnectionArgs
    {
        public string ServerIP
        {
            get;
            set;
        }

        public string ServerHostName
        {
            get; set;
        }

        public string ServerPort
        {
            get;
            set;
        }

        public string SelectedLogin
        {
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        public int rnd
        {
            get;
            set;
        }
    }
}

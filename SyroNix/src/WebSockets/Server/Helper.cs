/*
 * Declares an internal class with a static SetupRights method taking a web root, login and
 * password.
 */
namespace WebSockets.Server
{
    class Helper
    {
        public static void SetupRights(string webRoot, string login, string psw)
        {
        }
    }
}

/*
 * Holds account info bytes decoded as ASCII text; non-ASCII bytes become question marks.
 */
using System.Text;

namespace CSTAHandler
{
    public class AccountInfo
    {
        public string HexChars { get; set; }
        public AccountInfo(byte[] byteArray)
        {
            HexChars = Encoding.ASCII.GetString(byteArray);
        }
    }
}

using System.Security.Cryptography;

namespace LaNet.Utilits
{
    /// <summary>
    /// MD5 of a text as lowercase hex (the same as the web server's Authorization.MD5Hash).
    /// </summary>
    public static class EnrMD5
    {
        public static string Result(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input));
                var sb = new System.Text.StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.AppendFormat("{0:x2}", b);
                return sb.ToString();
            }
        }
    }
}

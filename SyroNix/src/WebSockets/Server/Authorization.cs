/*
 * Checks a login against the user list in OCM_Users.OcmUsers in three ways. The first is a
 * challenge, where the client sends the MD5 of the stored password joined with a number. The
 * second compares the password as plain text, and the third receives the password as AES
 * ciphertext with its key and IV in base64. Users are scanned in list order and the first match is
 * accepted. The static psw field is the shared state: the MD5 and plain checks set it, with
 * Core.loggedInUserName, only on success, while the array overload sets it before matching.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using GlobalTypes.Configurations.Users;

namespace WebSockets.Server
{
    public class Authorization
    {
        public Authorization()
        {
        }
        //logged user password
        public static string psw = string.Empty;

        /// <summary>
        /// Example: stored password "abc" and rnd 42 give MD5Hash("abc42"), 32 lowercase hex
        /// characters, which must equal inpsw exactly, case included.
        /// </summary>
        public static AuthResult CheckLoginMD5(string login, string inpsw, int rnd)
        {
            foreach (var user in OCM_Users.OcmUsers)
            {
                if (user.Login == login && MD5Hash(user.Password + rnd.ToString()) == inpsw)
                {
                    psw = user.Password;
                    SyroNix.Core.loggedInUserName = user.Name;
                    return AuthResult.accepted;
                }
            }
            return AuthResult.rejected;
        }

        public static AuthResult CheckLogin(string login, string inpsw)
        {
            foreach (var user in OCM_Users.OcmUsers)
            {
                if (user.Login == login && user.Password == inpsw)
                {
                    psw = user.Password;
                    SyroNix.Core.loggedInUserName = user.Name;
                    return AuthResult.accepted;
                }
            }

            return AuthResult.rejected;
        }

        public static AuthResult CheckLogin(string login, string[] pswArray)
        {
            // pswArray needs at least four base64 entries: index 0 is the AES key, 1 the IV and 3
            // the ciphertext. A shorter array or bad base64 throws before any user is checked.
            byte[] byteKey = Convert.FromBase64String(pswArray[0]);
            byte[] byteIV = Convert.FromBase64String(pswArray[1]);
            byte[] byteKeyEncr = Convert.FromBase64String(pswArray[2]);
            byte[] bytePswEncr = Convert.FromBase64String(pswArray[3]);

            psw = DecryptStringFromBytesAes(bytePswEncr, byteKey, byteIV);

            foreach (var user in OCM_Users.OcmUsers)
            {
                if (user.Login == login && user.Password == psw)
                {
                    return AuthResult.accepted;
                }
            }
            return AuthResult.rejected;
        }

        /// <summary>
        /// Encoding.ASCII turns each non-ASCII character into '?', and each of the 16 hash bytes
        /// becomes two lowercase hex digits.
        /// </summary>
        public static string MD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                var hash = md5.ComputeHash(inputBytes);

                var sb = new System.Text.StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.AppendFormat("{0:x2}", b);
                return sb.ToString();
            }
        }

        private static bool ArraysEqual(byte[] a, byte[] b)
        {
            if (a.Length != b.Length) return false;
            for (int i = 0; i < a.Length; i++) if (a[i] != b[i]) return false;
            return true;
        }

        string AesDecrypt(string pswenc, string key)
        {
            Aes aesAlg = Aes.Create();
            return null;
        }

        /// <summary>
        /// Aes.Create defaults to CBC mode with PKCS7 padding, so the sender must encrypt the same
        /// way; the key must be 16, 24 or 32 bytes and the IV 16.
        /// </summary>
        private static string DecryptStringFromBytesAes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0)
                throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0)
                throw new ArgumentNullException("IV");
            string answ = null;

            using (Aes aesAlg = Aes.Create())
            {
                // If a setter refuses the key or IV size, the exception is caught and the values
                // generated by Aes.Create stay in place for the decryptor.
                try
                {aesAlg.Key = Key;aesAlg.IV = IV;} catch (Exception) { }

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // StreamReader decodes the plaintext as UTF-8 unless a byte-order mark
                        // says otherwise.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            answ = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return answ;
        }
    }
}

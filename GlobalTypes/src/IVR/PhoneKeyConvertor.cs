/*
 * Turns phone keys into text: one key becomes its character, and a list becomes a space-separated
 * string.
 */
using System.Collections.Generic;

namespace GlobalTypes.IVR
{
    public class PhoneKeyConvertor
    {
        /// <summary>
        /// Digits map to "0"–"9", Star to "*", Hash to "#", and A–D to their letters; None and any
        /// other value give an empty string.
        /// </summary>
        public static string PhoneKeyToString(PhoneKey phoneKey)
        {
            switch (phoneKey)
            {
                case PhoneKey.Zero:
                    return "0";
                case PhoneKey.One:
                    return "1";
                case PhoneKey.Two:
                    return "2";
                case PhoneKey.Three:
                    return "3";
                case PhoneKey.Four:
                    return "4";
                case PhoneKey.Five:
                    return "5";
                case PhoneKey.Six:
                    return "6";
                case PhoneKey.Seven:
                    return "7";
                case PhoneKey.Eight:
                    return "8";
                case PhoneKey.Nine:
                    return "9";
                case PhoneKey.Star:
                    return "*";
                case PhoneKey.Hash:
                    return "#";
                case PhoneKey.A:
                    return "A";
                case PhoneKey.B:
                    return "B";
                case PhoneKey.C:
                    return "C";
                case PhoneKey.D:
                    return "D";
                case PhoneKey.None:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Example: [One, Star, Two] gives "1 * 2". Only trailing spaces are trimmed, so a None
        /// inside the list leaves a double space, as [One, None, Two] gives "1  2"; an empty list
        /// gives "".
        /// </summary>
        public static string GetKeysString(List<PhoneKey> phoneKeys)
        {
            string result = string.Empty;
            foreach (var p in phoneKeys)
            {
                result = result + PhoneKeyToString(p) + " ";
            }
            return result.TrimEnd(' ');
        }
    }
}

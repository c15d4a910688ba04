/*
 * Builds a new lookup table on each call, from spelled-out Russian number words to the base names
 * of the audio clips that voice them. A caller that has already turned a number into words can
 * then find the clip for each word. The method keeps no state between calls, and each returned
 * dictionary belongs to its caller.
 */
using System.Collections.Generic;

namespace CallManager.IVR
{
    /// <summary>
    /// Maps Russian number words to audio file base names. Gendered forms use m/f suffixes, and
    /// plural forms of thousand, million and billion have their own files.
    /// </summary>
    public class NumbersDidctionary
    {
        /// <summary>
        /// Only the exact string "ru" fills the table, because == compares ordinally and with case.
        /// So "RU", "ru-RU" or null all give an empty dictionary.
        /// </summary>
        public static Dictionary<string, string> GetNumbersToWavFilesDictionary(string locale)
        {
            // The default string comparer is used, so a word must match its key letter for letter
            // to find a clip.
            Dictionary<string, string> NumbersToWavFilesDictionary = new Dictionary<string, string>();


            // Any other locale gets an empty dictionary, so callers must handle a missing word.
            if (locale == "ru")
            {
                // Add throws ArgumentException on a repeated key, so a new word that repeats an
                // existing key would make every "ru" call fail.
                NumbersToWavFilesDictionary.Add("ноль", "0");

                // The caller must choose the gendered word itself. For example, 2000 is spoken
                // "две тысячи", which gives "2f" then "1000p2".
                NumbersToWavFilesDictionary.Add("один", "1m");
                NumbersToWavFilesDictionary.Add("одна", "1f");
                NumbersToWavFilesDictionary.Add("два", "2m");
                NumbersToWavFilesDictionary.Add("две", "2f");
                NumbersToWavFilesDictionary.Add("три", "3");
                NumbersToWavFilesDictionary.Add("четыре", "4");
                NumbersToWavFilesDictionary.Add("пять", "5");
                NumbersToWavFilesDictionary.Add("шесть", "6");
                NumbersToWavFilesDictionary.Add("семь", "7");
                NumbersToWavFilesDictionary.Add("восемь", "8");
                NumbersToWavFilesDictionary.Add("девять", "9");

                // Each teen is one word and one clip, so 15 plays "15" rather than "10" followed
                // by "5".
                NumbersToWavFilesDictionary.Add("десять", "10");
                NumbersToWavFilesDictionary.Add("одиннадцать", "11");
                NumbersToWavFilesDictionary.Add("двеннадцать", "12");
                NumbersToWavFilesDictionary.Add("тринадцать", "13");
                NumbersToWavFilesDictionary.Add("четырнадцать", "14");
                NumbersToWavFilesDictionary.Add("пятнадцать", "15");
                NumbersToWavFilesDictionary.Add("шестнадцать", "16");
                NumbersToWavFilesDictionary.Add("семнадцать", "17");
                NumbersToWavFilesDictionary.Add("восемнадцать", "18");
                NumbersToWavFilesDictionary.Add("девятьнадцать", "19");
                NumbersToWavFilesDictionary.Add("двадцать", "20");

                NumbersToWavFilesDictionary.Add("тридцать", "30");
                NumbersToWavFilesDictionary.Add("сорок", "40");

                NumbersToWavFilesDictionary.Add("пятьдесят", "50");
                NumbersToWavFilesDictionary.Add("шестьдесят", "60");
                NumbersToWavFilesDictionary.Add("семьдесят", "70");
                NumbersToWavFilesDictionary.Add("восемьдесят", "80");
                NumbersToWavFilesDictionary.Add("девяносто", "90");

                // Each hundred has its own clip, so 345 plays three clips: "300", "40", "5".
                NumbersToWavFilesDictionary.Add("сто", "100");
                NumbersToWavFilesDictionary.Add("двести", "200");
                NumbersToWavFilesDictionary.Add("триста", "300");
                NumbersToWavFilesDictionary.Add("четыреста", "400");
                NumbersToWavFilesDictionary.Add("пятьсот", "500");
                NumbersToWavFilesDictionary.Add("шестьсот", "600");
                NumbersToWavFilesDictionary.Add("семьсот", "700");
                NumbersToWavFilesDictionary.Add("восемьсот", "800");
                NumbersToWavFilesDictionary.Add("девятьсот", "900");

                NumbersToWavFilesDictionary.Add("тысяча", "1000");

                // The p2 and p5 suffixes mark the grammatical forms used after 2-4 and after 5 or
                // more.
                NumbersToWavFilesDictionary.Add("тысячи", "1000p2");
                NumbersToWavFilesDictionary.Add("тысяч", "1000p5");

                // Million and billion each have a base word and one "_p2" plural entry. For
                // example, 5 000 000 as "пять миллионов" gives "5" then "1mln_p2".
                NumbersToWavFilesDictionary.Add("миллион", "1mln");
                NumbersToWavFilesDictionary.Add("миллионов", "1mln_p2");


                NumbersToWavFilesDictionary.Add("миллиард", "1mlrd");
                NumbersToWavFilesDictionary.Add("миллиардов", "1mlrd_p2");
            }
            // Returns the instance built above, which is empty unless the locale matched.
            return NumbersToWavFilesDictionary;
        }
    }
}

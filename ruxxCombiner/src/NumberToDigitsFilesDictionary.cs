/*
 * Builds a lookup from Russian number words to the base names of the number sound files.
 * StringToWavSequence appends ".wav" to each name and checks the file in the sound folder. Each
 * call returns a new dictionary, so no caller sees another caller's changes.
 */
using System.Collections.Generic;




namespace ruxxCombiner
{
    class NumberToDigitsFilesDictionary
    {


        /// <summary>
        /// Keys must match the words exactly as NumberToString writes them, because the default
        /// string comparer is case-sensitive. A capitalised word, or one with punctuation attached,
        /// gets no match.
        /// </summary>
        public static Dictionary<string, string> GetNumberWavFilesDictionary()
        {
            // Dictionary.Add throws on a repeated key, so adding the same word twice here would
            // make every call fail.
            Dictionary<string, string> numberWavFilesDictionary = new Dictionary<string, string>();
            numberWavFilesDictionary.Add("ноль", "0");
            // Number words whose form depends on gender get separate files: один and одна map to
            // 1m and 1f, два and две map to 2m and 2f. Three and above share one file per value.
            numberWavFilesDictionary.Add("один", "1m");
            numberWavFilesDictionary.Add("одна", "1f");
            numberWavFilesDictionary.Add("два", "2m");
            numberWavFilesDictionary.Add("две", "2f");
            numberWavFilesDictionary.Add("три", "3");
            numberWavFilesDictionary.Add("четыре", "4");
            numberWavFilesDictionary.Add("пять", "5");
            numberWavFilesDictionary.Add("шесть", "6");
            numberWavFilesDictionary.Add("семь", "7");
            numberWavFilesDictionary.Add("восемь", "8");
            numberWavFilesDictionary.Add("девять", "9");
            numberWavFilesDictionary.Add("десять", "10");
            numberWavFilesDictionary.Add("одиннадцать", "11");
            numberWavFilesDictionary.Add("двенадцать", "12");
            numberWavFilesDictionary.Add("тринадцать", "13");
            numberWavFilesDictionary.Add("четырнадцать", "14");
            numberWavFilesDictionary.Add("пятнадцать", "15");
            numberWavFilesDictionary.Add("шестнадцать", "16");
            numberWavFilesDictionary.Add("семнадцать", "17");
            numberWavFilesDictionary.Add("восемнадцать", "18");
            numberWavFilesDictionary.Add("девятнадцать", "19");
            numberWavFilesDictionary.Add("двадцать", "20");
            numberWavFilesDictionary.Add("тридцать", "30");
            numberWavFilesDictionary.Add("сорок", "40");
            numberWavFilesDictionary.Add("пятьдесят", "50");
            numberWavFilesDictionary.Add("шестьдесят", "60");
            numberWavFilesDictionary.Add("семьдесят", "70");
            numberWavFilesDictionary.Add("восемьдесят", "80");
            numberWavFilesDictionary.Add("девяносто", "90");
            numberWavFilesDictionary.Add("сто", "100");
            numberWavFilesDictionary.Add("двести", "200");
            numberWavFilesDictionary.Add("триста", "300");
            numberWavFilesDictionary.Add("четыреста", "400");
            numberWavFilesDictionary.Add("пятьсот", "500");
            numberWavFilesDictionary.Add("шестьсот", "600");
            numberWavFilesDictionary.Add("семьсот", "700");
            numberWavFilesDictionary.Add("восемьсот", "800");
            numberWavFilesDictionary.Add("девятьсот", "900");
            numberWavFilesDictionary.Add("тысяча", "1000");
            // Each scale word has three forms, and each form maps to a name built from the number
            // with no suffix, p2 or p5. For example, "две тысячи" resolves to 2f then 1000p2, and
            // "пять тысяч" resolves to 5 then 1000p5.
            numberWavFilesDictionary.Add("тысячи", "1000p2");
            numberWavFilesDictionary.Add("тысяч", "1000p5");
            numberWavFilesDictionary.Add("миллион", "1000000");
            numberWavFilesDictionary.Add("миллиона", "1000000p2");
            numberWavFilesDictionary.Add("миллионов", "1000000p5");
            numberWavFilesDictionary.Add("миллиард", "1000000000");
            numberWavFilesDictionary.Add("миллиарда", "1000000000p2");
            numberWavFilesDictionary.Add("миллиардов", "1000000000p5");
            return numberWavFilesDictionary;
        }


    }


}

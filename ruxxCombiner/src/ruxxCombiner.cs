/*
 * Turns a prefixed variable string into Russian words and, for voice prompts, into a sequence of
 * number sound files assembled in memory. The first character picks the handling: N for numbers, D
 * for dates and S for literal strings, plus M (numbers) and T (times) in the action constructor.
 * NumberToString splits a number into billions, millions, thousands and the rest, spelling each
 * group below a thousand with ProccesNumber. StringToWavSequence then maps each word through
 * NumberToDigitsFilesDictionary to a file name or an NF- token. With TTS the words go to the
 * action's messTtsText; otherwise the sequence goes to WavInMemoryAssembler and its stream is
 * copied into the action. The field male is read by ProccesNumber and briefly switched while it
 * recurses, so it is shared state for the whole conversion.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;



namespace ruxxCombiner
{
    /// <summary>
    /// Keys for monthNames. Only Nominative and Genitive have tables, so MonthName returns an empty
    /// string for the other four cases.
    /// </summary>
    public enum TextCase
    {
        Nominative,
        Genitive,
        Dative,
        Accusative,
        Instrumental,
        Prepositional
    }

    /// <summary>
    /// All the work happens in a constructor, and the results are read afterwards from the public
    /// properties and from the IvrAction that was passed in.
    /// </summary>
    public class ruxxCombiner
    { 
        /// <summary>
        /// Holds the words produced for the input; for example, "N25" gives "двадцать пять". It
        /// stays empty when the prefix is not recognised or parsing fails.
        /// </summary>
        public string numberStr { get; protected set; } = string.Empty;

        /// <summary>
        /// Для нормальной сборки
        /// </summary>
        public Males male = Males.Ro;

        /// <summary>
        /// String file name for memory prefix
        /// </summary>
        public string AssembledFileName { get; protected set; } = string.Empty;

        /// <summary>
        /// //Nr9p1n00q0m1000p2z0 //NF-
        /// </summary>
        public string wavCombineResult { get; protected set; } = string.Empty;



        #region CONSTRUCTOR


        /// <summary>
        /// Для цифр
        /// </summary>
        /// <param name="actionVariable"></param>
        public ruxxCombiner(string actionVariable)
        {
            // The first character, in either case, selects the conversion and the rest of the
            // string is the value. Each test checks a different letter, so at most one branch
            // runs.
            if (actionVariable.ToUpper().StartsWith("N")) // для цифр
            {

                double _number = 0;
                // The value is parsed as a double and cast to int, so any fraction is dropped:
                // "N12.7" yields "двенадцать".
                if (Double.TryParse(actionVariable.Remove(0, 1), out _number))
                {
                    numberStr = NumberToString((int)_number);
                }
            }

            if (actionVariable.ToUpper().StartsWith("D")) // для дат
            {


                DateTime _date;

                // Dates become day, genitive month and year, e.g. 7 July 2015 gives "07 июля
                // 2015".
                if (DateTime.TryParse(actionVariable.Remove(0, 1), out _date))
                {
                    numberStr = DateToString(_date);
                }
            }


            // просто Со строкой
            if (actionVariable.ToUpper().StartsWith("S"))
            {
                // Text after S is stored unchanged.
                numberStr = actionVariable.Remove(0, 1);
            }





        }

        /// <summary>
        /// Для обработки действий
        /// </summary>
        /// <param name="action"></param>
        /// <param name="actionVariable"></param>
        /// <param name="nodeName"></param>
        /// <param name="currency"></param>
        /// <param name="justCheck"></param>
        public ruxxCombiner(IvrAction action, string actionVariable, string nodeName, string currency = "", bool justCheck = false)
        {
            // male is set before MakeSound so that ProccesNumber already picks this action's forms
            // of one and two.
            male = action.VariableMale;
            if(!string.IsNullOrEmpty(currency))
            {
                // The default currency is replaced only when a non-empty value is passed.
                this.currency = currency;
            }
            MakeSound(action, actionVariable, nodeName, justCheck);
        }
        #endregion


        #region Цифры

        private void MakeSound(IvrAction action, string actionVariable, string nodeName, bool justCheck = false)
        {
            // Both N and M prefixes are treated as numbers in this method.
            if (actionVariable.ToUpper().StartsWith("N")||actionVariable.ToUpper().StartsWith("M")) // для цифр
            {

                double _number = 0;
                if (Double.TryParse(actionVariable.Remove(0, 1), out _number))
                {
                    numberStr = NumberToString((int)_number);
                    if (action.UseTts)
                    {
                        // TTS reads the words directly, and AssembledFileName is cleared so no
                        // assembled file is reported.
                        action.messTtsText = numberStr;
                        AssembledFileName = "";
                    }
                    else
                    { 
                            // The GUID makes the output name unique per call, giving
                            // VairiabelFiles/<nodeName>-<guid>.wav.
                            Guid mFileGuid = Guid.NewGuid();
                            wavCombineResult = StringToWavSequence(numberStr, mFileGuid.ToString(), Path.Combine("WavNumbers", "ru"));
                            // An empty sequence means the number gave no tokens, so no file name
                            // is set and nothing is assembled.
                            if (!string.IsNullOrEmpty(wavCombineResult))
                            { // //Nr9p1n00q0m1000p2z0 //NF- 
                                action.messFileName = Path.Combine("VairiabelFiles",nodeName+"-"+ mFileGuid +".wav");
                                // With justCheck, messFileName and wavCombineResult are set, but
                                // no audio is built and VariableMemoryStream is not assigned.
                                if (justCheck)
                                    return;
                            // The assembler is disposed at the end of this block, so its stream is
                            // copied first into a new MemoryStream held by the action.
                            using (WavInMemoryAssembler bw = new WavInMemoryAssembler(wavCombineResult, Path.Combine("WavNumbers", "ru")))
                            {
                                // The stream is copied only when it is non-null and longer than 44
                                // bytes. Otherwise VariableMemoryStream and AssembledFileName are
                                // left unchanged.
                                if (bw.ms != null && bw.ms.Length > 44)
                                {
                                    action.VariableMemoryStream = new MemoryStream();
                                    bw.ms.Flush();
                                    // CopyTo reads from the current position, so a stream left at
                                    // its end would copy nothing without this rewind.
                                    bw.ms.Position = 0;
                                    bw.ms.CopyTo(action.VariableMemoryStream);
                                    AssembledFileName = action.messFileName;
                                    
                                }
                            }
                            }
                        
                    }
                }
            }

            if (actionVariable.ToUpper().StartsWith("D")) // для дат
            {
                DateTime _date;

                if (DateTime.TryParse(actionVariable.Remove(0, 1), out _date))
                {
                    // Date words go to TTS and to numberStr. In the file path numberStr is not
                    // set, and the sequence stays in the local sqnc rather than in
                    // wavCombineResult.
                    var dts = DateToString(_date);
                    if (action.UseTts)
                    {
                        action.messTtsText = dts;
                        numberStr = dts;
                    }
                    else
                    {
                            Guid mFileGuid = Guid.NewGuid();
                            string sqnc =  StringToWavSequence(dts, mFileGuid.ToString(), Path.Combine("WavNumbers", "ru"));
                            if (!string.IsNullOrEmpty(sqnc))
                            { // //Nr9p1n00q0m1000p2z0 //NF- 
                                action.messFileName = Path.Combine("VairiabelFiles",nodeName + "-"+ mFileGuid + ".wav");
                                using (WavInMemoryAssembler bw = new WavInMemoryAssembler(sqnc, Path.Combine("WavNumbers", "ru")))
                                {

                                    if (bw.ms != null && bw.ms.Length > 44)
                                    {
                                        action.VariableMemoryStream = new MemoryStream();
                                        bw.ms.Flush();
                                        bw.ms.Position = 0;
                                        bw.ms.CopyTo(action.VariableMemoryStream);
                                    AssembledFileName = action.messFileName;
                                }
                                }   
                            }
                    }
                }
            }

            // For times, TTS gets the raw text after T, while audio is built from separate hour
            // and minute words.
            if (actionVariable.ToUpper().StartsWith("T")) // для времени TimeToString
            {
                DateTime _time;

                if (DateTime.TryParse(actionVariable.Remove(0, 1), out _time))
                {
                    var _tstring = TimeToString(_time);
                    if (action.UseTts)
                    {
                        action.messTtsText = actionVariable.Remove(0, 1);
                    }
                    else
                    {
                            Guid mFileGuid = Guid.NewGuid();
                            var _hour_str = NumberToString(_time.Hour);
                            var _minute_str = NumberToString(_time.Minute);
                            // A zero minute is spoken twice: 14:00 gives "четырнадцать ноль ноль",
                            // and the sequence "14.wav 0.wav 0.wav" when those files exist.
                            numberStr = _hour_str + " " + _minute_str + (_time.Minute == 0 ? " " + _minute_str : "");

                            // Hour and minute are mapped separately and joined with a space, so
                            // the sequence has the same shape as numberStr.
                            var _hour_str_seq = StringToWavSequence(_hour_str, mFileGuid.ToString(), Path.Combine("WavNumbers", "ru"));
                            var _minute_str_seq = StringToWavSequence(_minute_str, mFileGuid.ToString(), Path.Combine("WavNumbers", "ru"));
                            // если минуты равны 0 то повторяем их
                            wavCombineResult =  _hour_str_seq + " " + _minute_str_seq + (_time.Minute == 0 ? " " + _minute_str_seq : "");

                            action.messFileName = Path.Combine("VairiabelFiles",nodeName + "-"+ mFileGuid + ".wav");
                        // As in the number branch, justCheck returns here with the file name set
                        // and nothing assembled.
                        if (justCheck)
                            return;
                        using (WavInMemoryAssembler bw = new WavInMemoryAssembler(wavCombineResult, Path.Combine("WavNumbers", "ru")))
                        {
                            if (bw.ms != null && bw.ms.Length > 44)
                            {
                                action.VariableMemoryStream = new MemoryStream();
                                bw.ms.Flush();
                                bw.ms.Position = 0;
                                bw.ms.CopyTo(action.VariableMemoryStream);
                                AssembledFileName = action.messFileName;
                            }
                        }
                    }
                }
            }


            // просто Со строкой
            if (actionVariable.ToUpper().StartsWith("S"))
            {
                // S strings are kept as text only. Without TTS no audio is made, and
                // wavCombineResult holds the "NF-STRING TYPE!" marker.
                numberStr = actionVariable.Remove(0, 1);
                if (action.UseTts)
                {
                    action.messTtsText = actionVariable.Remove(0, 1);
                }
                else
                {
                    wavCombineResult = "NF-STRING TYPE!";
                }
            }

        }

        /// <summary>
        /// Assembling wav sequence from number string and the number-to-file dictionary
        /// </summary>
        /// <param name="numberStr">String of digits "one two three" ishodnaya sequence</param>
        /// <returns></returns>
        public string StringToWavSequence(string numberStr, string   fileID, string mWavPath = "WavNumbers\\ru")
        {

            string resultString = string.Empty;
            string[] arr = new string[(numberStr.Trim().Split(' ')).Length];


            List<String> wavesId = new List<string>();


            // A fresh dictionary is built on every call.
            Dictionary<String, String> numberWavFilesDictionary = NumberToDigitsFilesDictionary.GetNumberWavFilesDictionary();
            // Splitting on single spaces leaves empty tokens where spaces repeat; the empty-string
            // check below skips them.
            foreach (string voiceNumber in numberStr.Trim().Split(' '))
            {
                if (numberWavFilesDictionary.ContainsKey(voiceNumber))
                {
                    // A word is used only if its file exists under mWavPath, so "двадцать одна"
                    // gives "20.wav 1f.wav". A known word whose file is absent becomes
                    // "NF-<word>".
                    if (File.Exists(Path.Combine(mWavPath, numberWavFilesDictionary[voiceNumber] + ".wav")))
                    {
                        resultString += numberWavFilesDictionary[voiceNumber] + ".wav ";
                        wavesId.Add(Path.Combine(mWavPath, numberWavFilesDictionary[voiceNumber] + ".wav"));
                    }
                    else
                    { 
                        resultString += "NF-" + voiceNumber + " ";
                    }

                }
                else
                {
                    // Words with no dictionary entry, such as "минус" or plain digits, become
                    // "NF-<word>".
                    if (!string.IsNullOrEmpty(voiceNumber))
                    {

                        resultString += "NF-" + voiceNumber + " ";
                    }
                }
            }


            // Tokens are separated by single spaces with the trailing one removed. An empty or
            // all-space input returns an empty string.
            return resultString.Trim();

        }


        /// <summary>
        /// Преобразование в строку
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public string NumberToString(int number)
        {
            string num = "";
            // A negative value gets the word минус and is then spelled as its absolute value: -5
            // gives "минус пять".
            if (number < 0)
            {
                num += "минус ";
                number = number * -1;
            }
            if (number == 0) num += "ноль ";
            else
            {
                // An int cannot reach three billion, so the billions count is only 1 or 2. For
                // example, 2 147 483 647 writes "два миллиарда" and continues with 147 483 647.
                if (number >= 1000000000)
                {
                    if (number >= 2000000000)
                    {
                        num += "два миллиарда ";
                    }
                    else num += "один миллиард ";
                    number %= 1000000000;
                }
                if (number >= 1000000)
                {
                    // The millions count, from 1 to 999, is spelled by ProccesNumber using the
                    // current male setting.
                    ProccesNumber(ref num, number / 1000000);
                    // The form follows the last digit of the millions count, 11 to 19 counting as
                    // 0: 21 gives "миллион", 3 gives "миллиона", 5, 10 and 12 give "миллионов".
                    int lastMillions = (number / 1000000) % 100 / 10 == 1 ? 0 : (number / 1000000) % 10;
                    if (lastMillions > 0 && lastMillions < 5)
                    {
                        if (lastMillions > 1) num += " миллиона ";
                        else num += " миллион ";
                    }
                    else num += " миллионов ";
                    number %= 1000000;
                }
                if (number >= 1000)
                {
                    // The last digit is worked out before the branch below: GetLastDigit(23)
                    // returns 3, and 12 yields 0 through the teen check.
                    double lastDigit = (number / 1000) % 100 / 10 == 1 ? 0 : GetLastDigit(number / 1000);
                    // Exactly one thousand is written directly, so 1005 gives "одна тысяча пять".
                    if ((number / 1000) == 1) num += " одна тысяча ";
                    else
                    {
                        // IsThosand forces одна or две for a final one or two, so 22 000 becomes
                        // "двадцать две тысячи".
                        ProccesNumber(ref num, number / 1000, true);
                        // The form follows the last digit: 21 000 uses "тысяча", 23 000 "тысячи",
                        // 25 000 "тысяч"; a last digit of 0, and 11 000 to 19 000, also give "тысяч".
                        if (lastDigit == 1)
                        {
                            num += " тысяча ";
                        }
                        else if (lastDigit < 5 && lastDigit > 1)
                        {
                            num += " тысячи ";
                        }
                        else
                        {
                            num += " тысяч ";
                        }
                    }
                    number %= 1000;
                }
                // The remainder below a thousand is added here. Zero adds nothing, so 3000 ends
                // with "три тысячи".
                ProccesNumber(ref num, number);
                num += " ";
            }
            // The pieces above are joined with doubled spaces, so runs of spaces are collapsed: "
            // одна тысяча пять " becomes "одна тысяча пять".
            string[] arr = num.Split(' ');
            string result = String.Empty;
            for (int i = 0; i < arr.Length; i++)
            {
                if(!string.IsNullOrEmpty(arr[i]))
                { result += arr[i] + " "; }
            }
            return result.TrimEnd(' ');
        }
        /// <summary>
        /// Конвертация целых чисел (до миллионов) в числительные пропись
        /// </summary>
        /// <param name="num">Справочник</param>
        /// <param name="value">long / int</param>
        /// <param name="IsThosand">Тысчяч или нет</param>
        private void ProccesNumber(ref string num, int value, bool IsThosand = false)
        {

            // For hundreds, 100 and 200 are whole words. Other digits are spelled by recursion and
            // given a suffix: 3 plus "ста" makes "триста", and 5 plus "сот" makes "пятьсот".
            if (value >= 100)
            {
                int fPart = value / 100;
                if (fPart == 1 || fPart == 2)
                {
                    if (fPart == 1) num += "сто ";
                    else num += "двести ";
                }
                else
                {
                    ProccesNumber(ref num, fPart);
                    if (fPart == 9) num += "сот ";
                    else if (fPart >= 5) num += "сот ";
                    else num += "ста ";
                }
                value = value % 100;
            }
            // From 20 up, 40 and 90 are whole words. Other tens spell the digit and add a suffix:
            // 2 plus "дцать" makes "двадцать", and 6 plus "десят" makes "шестьдесят".
            if (value >= 20)
            {
                int fPart = (value) / 10;
                if (fPart == 4 || fPart == 1 || fPart == 9)
                {
                    if (fPart == 9) num += "девяносто ";
                    else num += "сорок ";
                }
                else
                {
                    // male is saved and set to Males.Ma so the tens stem uses "два", then restored
                    // for the units that follow.
                    Males tMale = male;
                    male = Males.Ma;
                    ProccesNumber(ref num, fPart);
                    male = tMale;
                    if (fPart > 4) num += "десят ";
                    else num += "дцать ";

                }
                // Only the units digit remains, and the switch after the else block writes it
                // without a trailing space.
                value = value % 10;

            }
            else
            {
                // Values below 20 finish here. Teens carry a trailing space, single digits don't,
                // and 0 writes nothing.
                switch (value)
                {
                    case 10:
                        num += "десять ";
                        break;
                    case 11:
                        num += "одиннадцать ";
                        break;
                    case 12:
                        num += "двенадцать ";
                        break;
                    case 13:
                        num += "тринадцать ";
                        break;
                    case 14:
                        num += "четырнадцать ";
                        break;
                    case 15:
                        num += "пятнадцать ";
                        break;
                    case 16:
                        num += "шестнадцать ";
                        break;
                    case 17:
                        num += "семнадцать ";
                        break;
                    case 18:
                        num += "восемнадцать ";
                        break;
                    case 19:
                        num += "девятнадцать ";
                        break;
                    case 9:
                        num += "девять";
                        break;
                    case 8:
                        num += "восемь";
                        break;
                    case 7:
                        num += "семь";
                        break;
                    case 6:
                        num += "шесть";
                        break;
                    case 5:
                        num += "пять";
                        break;
                    case 4:
                        num += "четыре";
                        break;
                    case 3:
                        num += "три";
                        break;
                    case 2:
                        // One and two take the forms одна and две when male is Males.So or when a
                        // thousands count is being spelled.
                        if (male == Males.So || IsThosand)
                        {
                            num += "две";
                        }
                        else
                        {
                            num += "два";
                        }
                        break;
                    case 1:
                        if (male == Males.So || IsThosand)
                        {
                            num += "одна";
                        }
                        else
                        {
                            num += "один";
                        }
                        break;
                    case 0:
                        break;
                }
                return;
            }

            // Writes the units after a tens word, such as the 5 of 25.
            switch (value)
            {
                case 9:
                    num += "девять";
                    break;
                case 8:
                    num += "восемь";
                    break;
                case 7:
                    num += "семь";
                    break;
                case 6:
                    num += "шесть";
                    break;
                case 5:
                    num += "пять";
                    break;
                case 4:
                    num += "четыре";
                    break;
                case 3:
                    num += "три";
                    break;
                case 2:
                    if (male == Males.So || IsThosand)
                    {
                        num += "две";
                    }
                    else
                    {
                        num += "два";
                    }
                    break;
                case 1:
                    if (male == Males.So || IsThosand)
                    {
                        num += "одна";
                    }
                    else
                    {
                        num += "один";
                    }
                    break;
                case 0:
                    break;
            }
        }
        /// <summary>
        /// Returns the final decimal digit by reading the last character of the number's text: 23
        /// gives 3.
        /// </summary>
        private int GetLastDigit(int number)
        {
            string temp = number.ToString();
            return Convert.ToUInt16(temp.Last().ToString());
        }
        #endregion


        /// <summary>
        /// This is the date form both constructors use: the day as two digits, the month in the
        /// genitive, and the year in digits.
        /// </summary>
        public string DateToString(DateTime dt)
        {
            return DateToTextLong(dt);
        }


        /// <summary>
        /// Gives 24-hour "HH:mm" text, e.g. "14:05". MakeSound's audio path uses the DateTime's
        /// Hour and Minute instead.
        /// </summary>
        public string TimeToString(DateTime dt)
        {
            return TimeToTextSimple(dt);
        }




        #region Months And Yeearsd



        /// <summary>// month - long
        /// Дата разговорная формат «07» июля 2015 года
        /// </summary>
        /// <param name="_date"></param>
        /// <returns></returns>
        public string DateToTextLong(DateTime _date, string _year)
        {
            // The day is wrapped in guillemets, and _year is added after a space only when it is
            // non-empty. With "года", 7 July 2015 gives «07» июля 2015 года.
            return string.Format("«{0}» {1} {2}", _date.Day.ToString("D2"), MonthName(_date.Month, TextCase.Genitive), _date.Year.ToString()) + (_year.Length == 0 ? "" : " ") + _year;
        }

        /// <summary>
        /// Дата разговорная 07 июля 2015
        /// </summary>
        /// <param name="_date"></param>
        /// <returns></returns>
        public string DateToTextLong(DateTime _date)
        {
            return string.Format("{0} {1} {2}", _date.Day.ToString("D2"), MonthName(_date.Month, TextCase.Genitive), _date.Year.ToString());
        }

        public string DateToTextQuarter(DateTime _date)
        {
            // For example, August 2015 gives "III квартал 2015".
            return NumeralsRoman(DateQuarter(_date)) + " квартал " + _date.Year.ToString();
        }
        public string DateToTextSimple(DateTime _date)
        {
            return string.Format("{0:dd.MM.yyyy}", _date);
        }
        public string TimeToTextSimple(DateTime _date)
        {
            return string.Format("{0:HH:mm}", _date);
        }
        public int DateQuarter(DateTime _date)
        {
            // Months 1 to 3 give quarter 1, and so on: May gives (4 / 3) + 1 = 2.
            return ((_date.Month - 1) / 3) + 1;

        }

        /// <summary>
        /// Each array starts with an empty entry, so a month number from 1 to 12 indexes it
        /// directly.
        /// </summary>
        private Dictionary<TextCase, string[]> monthNames = new Dictionary<TextCase, string[]>{
            {
                TextCase.Nominative,
                new string[]{"", "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"}
            },
            {
                TextCase.Genitive,
                new string[]{"", "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря"}
            }
        };
        public string MonthName(int _month, TextCase _case)
        {
            string result = "";
            // Month numbers outside 1 to 12, and cases with no table, give an empty string.
            if (_month > 0 && _month <= 12 && monthNames.ContainsKey(_case))
            {
                return monthNames[_case][_month];
            }
            return result;
        }
        public string NumeralsRoman(int _number)
        {
            string result = "";
            // Only 1 to 4 are covered, which is the range DateQuarter returns; any other value
            // gives an empty string.
            switch (_number)
            {
                case 1:
                    result = "I";
                    break;
                case 2:
                    result = "II";
                    break;
                case 3:
                    result = "III";
                    break;
                case 4:
                    result = "IV";
                    break;
            }
            return result;
        }

        #endregion

        /// <summary>
        /// This is the default currency word. The action constructor replaces it only with a
        /// non-empty value.
        /// </summary>
        public string currency = "лей";

        public string and = " și ";
    }
}

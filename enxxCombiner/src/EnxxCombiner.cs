/*
 * Turns an IVR action variable into spoken output: either text for text-to-speech, or a list of
 * prerecorded English WAV clips assembled in memory. The first character of the variable picks the
 * kind: N or M for numbers (M only in the action-based path), D for dates, T for times and S for
 * plain strings. The rest of the variable is parsed to match that kind. Numbers are spelled as
 * capitalized English words by a recursive digit-group converter (ones, tens, ConvertWholeNumber,
 * ConvertToWords). Those words are then looked up in a word-to-clip dictionary, which yields a
 * space-separated list of clip names under WavNumbers/en. The action-based constructor fills the
 * action's TTS text, file name and memory stream, while the public properties keep the spelled
 * text, the clip list and the assembled file name for the caller to inspect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IVR = GlobalTypes.IVR;

namespace enxxCombiner
{
    /// <summary>
    /// Keys must match the speller's spelling and capitalization exactly, because
    /// StringToWavSequence looks them up with the default case-sensitive comparer.
    /// </summary>
    class NumberToDigitsFilesDictionary
    {
        /// <summary>
        /// Builds a new dictionary on every call, mapping each word to the base name of its clip
        /// without the ".wav" extension.
        /// </summary>
        public static Dictionary<string, string> GetNumberWavFilesDictionary()
        {
            Dictionary<string, string> numbersPrerecordedPaths = new Dictionary<string, string>();
            numbersPrerecordedPaths.Add("Zero", "0");
            numbersPrerecordedPaths.Add("One", "1");
            numbersPrerecordedPaths.Add("Two", "2");
            numbersPrerecordedPaths.Add("Three", "3");
            numbersPrerecordedPaths.Add("Four", "4");
            numbersPrerecordedPaths.Add("Five", "5");
            numbersPrerecordedPaths.Add("Six", "6");
            numbersPrerecordedPaths.Add("Seven", "7");
            numbersPrerecordedPaths.Add("Eight", "8");
            numbersPrerecordedPaths.Add("Nine", "9");
            numbersPrerecordedPaths.Add("Ten", "10");
            numbersPrerecordedPaths.Add("Eleven", "11");
            numbersPrerecordedPaths.Add("Twelve", "12");
            numbersPrerecordedPaths.Add("Thirteen", "13");
            numbersPrerecordedPaths.Add("Fourteen", "14");
            numbersPrerecordedPaths.Add("Fifteen", "15");
            numbersPrerecordedPaths.Add("Sixteen", "16");
            numbersPrerecordedPaths.Add("Seventeen", "17");
            numbersPrerecordedPaths.Add("Eighteen", "18");
            numbersPrerecordedPaths.Add("Nineteen", "19");
            numbersPrerecordedPaths.Add("Twenty", "20");
            numbersPrerecordedPaths.Add("Thirty", "30");
            // The key is spelled as tens() emits it; changing one side without the other turns
            // every such word into an NF- marker.
            numbersPrerecordedPaths.Add("Fourty", "40");
            numbersPrerecordedPaths.Add("Fifty", "50");
            numbersPrerecordedPaths.Add("Sixty", "60");
            numbersPrerecordedPaths.Add("Seventy", "70");
            numbersPrerecordedPaths.Add("Eighty", "80");
            numbersPrerecordedPaths.Add("Ninety", "90");
            numbersPrerecordedPaths.Add("Hundred", "hundred");
            numbersPrerecordedPaths.Add("Thousand", "thousand");
            numbersPrerecordedPaths.Add("Million", "million");
            numbersPrerecordedPaths.Add("Billion", "1mlrd");

            return numbersPrerecordedPaths;

        }

    }

    /// <summary>
    /// Only Nominative and Genitive have month tables in monthNames, so any other case makes
    /// MonthName return an empty string.
    /// </summary>
    public enum TextCase { Nominative, Genitive, Dative, Accusative, Instrumental, Prepositional };

    public class enxxCombiner
    {

        /// <summary>
        /// Copied from action.VariableMale by the action-based constructor; the string-only
        /// constructor leaves it undefined.
        /// </summary>
        public IVR.Males male = IVR.Males.undefined;
        /// <summary>
        /// Holds the last spelled text; NumberToString also writes it as a side effect, so any call
        /// to that method overwrites it.
        /// </summary>
        public string numberStr { get; protected set; } = string.Empty;
        /// <summary>
        /// Set only after a stream longer than a WAV header has been copied into the action, so an
        /// empty value means no audio was produced: TTS mode, justCheck, a failed parse or a
        /// too-short stream.
        /// </summary>
        public string AssembledFileName { get; protected set; } = string.Empty;
        /// <summary>
        /// Holds the clip list for numbers and times, or a marker for S variables in non-TTS mode;
        /// the date branch keeps its list in a local instead.
        /// </summary>
        public string wavCombineResult { get; protected set; } = string.Empty;

        public string and = " și ";
        /// <summary>
        /// Default value, replaced only when the action-based constructor receives a non-empty
        /// currency.
        /// </summary>
        public string currency = "dollar";

        /// <summary>
        /// Index 0 is an empty placeholder, so a month number from 1 to 12 indexes the arrays
        /// directly; the Nominative names are English and the Genitive names are Cyrillic.
        /// </summary>
        Dictionary<TextCase, String[]> monthNames = new Dictionary<TextCase, string[]> {
        { TextCase.Nominative, new String[] {
        "", "January", "February", "March", "April",
        "May", "June", "July", "Auguest", "September",
        "October", "November", "December"

        }},
        { TextCase.Genitive, new String[] {
        "",
        "января", "февраля", "марта", "апреля",
        "мая", "июня", "июля", "августа",
        "сентября", "октября", "ноября", "декабря"
        }}
    };

        /// <summary>
        /// Computes only numberStr and builds no audio. The prefix is checked case-insensitively;
        /// an unknown prefix or a failed parse leaves numberStr empty.
        /// </summary>
        public enxxCombiner(string actionVariable)
        {
            if (actionVariable.ToUpper().StartsWith("N"))
            {
                double _InputNumber = 0;
                if (double.TryParse(actionVariable.Remove(0, 1), out _InputNumber))
                {
                    // The cast truncates toward zero, so "N12.9" is spelled Twelve and "N-3.7"
                    // Minus Three.
                    numberStr = NumberToString((int)_InputNumber);
                }
            }

            if (actionVariable.ToUpper().StartsWith("D"))
            {

                DateTime _inpDate = DateTime.MinValue;

                // DateTime.TryParse reads the text with the current culture's date conventions.
                if (DateTime.TryParse(actionVariable.Remove(0, 1), out _inpDate))
                {
                    numberStr = DateToString(_inpDate);
                }
            }

            if (actionVariable.ToUpper().StartsWith("S"))
            {

                // The remainder after the prefix is stored unchanged, with no spelling.
                numberStr = actionVariable.Remove(0, 1);

            }

        }

        /// <summary>
        /// Stores the voice and the optional currency first, then runs MakeSound, which writes its
        /// results into the action and into this object's properties.
        /// </summary>
        public enxxCombiner(IVR.IvrAction action, string actionVariable, string nodeName, string currency = "", bool justCheck = false)
        {
            male = action.VariableMale;

            if (!string.IsNullOrEmpty(currency)) this.currency = currency;

            MakeSound(action, actionVariable, nodeName, justCheck);
        }

        /// <summary>
        /// Each kind is tested on the first character, so at most one branch runs. With justCheck
        /// set, the number and time branches stop after setting messFileName and assemble no audio.
        /// </summary>
        private void MakeSound(IVR.IvrAction action, string actionVariable, string nodeName, bool justCheck = false)
        {
            // numbers
            if (actionVariable.ToUpper().StartsWith("N") || actionVariable.ToUpper().StartsWith("M")) // N for numbers and M for money
            {
                double _InputNumber = 0;
                if (double.TryParse(actionVariable.Remove(0, 1), out _InputNumber))
                {
                    // Numbers are handled as int after truncation, and M is processed exactly like
                    // N.
                    numberStr = NumberToString((int)_InputNumber);

                    if (action.UseTts)
                    {
                        // Make result
                        action.messTtsText = numberStr;
                        // In TTS mode no clip is assembled, so the assembled name is left empty.
                        AssembledFileName = string.Empty;
                    }
                    else
                    {
                        // The new GUID names the output uniquely; the same id goes into
                        // messFileName below.
                        Guid _fileId = Guid.NewGuid();
                        wavCombineResult = StringToWavSequence(numberStr, _fileId.ToString(), Path.Combine("WavNumbers", "en"));

                        // An empty list, as when spelling failed, leaves the action untouched; a
                        // list that still holds NF- markers goes on to assembly.
                        if (!string.IsNullOrEmpty(wavCombineResult))
                        {
                            action.messFileName = Path.Combine("VairiabelFiles", nodeName + "-" + _fileId.ToString() + ".wav");

                            // The file name is already on the action, but AssembledFileName stays
                            // empty because nothing was assembled.
                            if (justCheck) return;

                            using (IVR.WavInMemoryAssembler ms = new IVR.WavInMemoryAssembler(wavCombineResult, Path.Combine("WavNumbers", "en")))
                            {
                                // A stream of 44 bytes or fewer holds no more than a canonical PCM
                                // WAV header, so it is not copied.
                                if (ms.ms != null && ms.ms.Length > 44)
                                {
                                    action.VariableMemoryStream = new MemoryStream();
                                    ms.ms.Flush();
                                    // CopyTo copies from the current position onward, so rewinding
                                    // is what puts the whole clip, header included, into the
                                    // action's stream.
                                    ms.ms.Position = 0;
                                    ms.ms.CopyTo(action.VariableMemoryStream);
                                    // Set only here, after the copy succeeds, so callers can treat
                                    // a non-empty AssembledFileName as proof that audio exists.
                                    AssembledFileName = action.messFileName;
                                }
                            }
                        }
                    }
                }

            }

            // date
            if (actionVariable.ToUpper().StartsWith("D"))
            {

                DateTime _inpDate = DateTime.MinValue;

                if (DateTime.TryParse(actionVariable.Remove(0, 1), out _inpDate))
                {
                    // Uses the long nominative form from DateToString, with the month name first.
                    string _date = DateToString(_inpDate);

                    if (action.UseTts)
                    {
                        // Make result
                        action.messTtsText = _date;
                        // For dates, numberStr is updated only in TTS mode.
                        numberStr = _date;
                    }
                    else
                    {
                        Guid _fileId = Guid.NewGuid();
                        // The list stays in a local here, so wavCombineResult is not updated by
                        // dates.
                        string dateWavSequre = StringToWavSequence(_date, _fileId.ToString(), Path.Combine("WavNumbers", "en"));

                        if (!string.IsNullOrEmpty(dateWavSequre))
                        {
                            action.messFileName = Path.Combine("VairiabelFiles", nodeName + "-" + _fileId.ToString() + ".wav");

                            using (IVR.WavInMemoryAssembler ms = new IVR.WavInMemoryAssembler(dateWavSequre, Path.Combine("WavNumbers", "en")))
                            {
                                if (ms.ms != null && ms.ms.Length > 44)
                                {
                                    action.VariableMemoryStream = new MemoryStream();
                                    ms.ms.Flush();
                                    ms.ms.Position = 0;
                                    ms.ms.CopyTo(action.VariableMemoryStream);
                                    AssembledFileName = action.messFileName;
                                }
                            }
                        }
                    }
                }
            }

            // time
            if (actionVariable.ToUpper().StartsWith("T"))
            {

                DateTime _inpTime = DateTime.MinValue;

                if (DateTime.TryParse(actionVariable.Remove(0, 1), out _inpTime))
                {
                    string s_time = TimeToString(_inpTime);

                    // TTS receives the raw text after the prefix, not the spelled words.
                    if (action.UseTts)
                    {
                        // Make result
                        action.messTtsText = actionVariable.Remove(0, 1);
                    }
                    else
                    {

                        if (s_time.Contains("AM") || s_time.Contains("PM"))
                        {
                            //ЧЧ и ММ AM/PM
                        }

                        Guid _wav_id = Guid.NewGuid();
                        // Each part is spelled on its own; for example, 14:00 gives "Fourteen "
                        // and "Zero ", each with a trailing space from ConvertToWords.
                        string _hour = NumberToString(_inpTime.Hour);
                        string _min = NumberToString(_inpTime.Minute);
                        // When the minute is zero, its word is repeated, so 14:00 becomes
                        // "Fourteen", then "Zero" twice, with extra spaces in between.
                        numberStr = _hour + " " + _min + (((_inpTime.Minute == 0) ? " " + _min + "" : ""));
                        string wav_hour = StringToWavSequence(_hour, _wav_id.ToString(), Path.Combine("WavNumbers", "en"));
                        string wav_min = StringToWavSequence(_min, _wav_id.ToString(), Path.Combine("WavNumbers", "en"));
                        // The same rule applies to clips: 14:00 gives "14.wav 0.wav 0.wav" when
                        // those files exist.
                        wavCombineResult = wav_hour + " " + wav_min + ((_inpTime.Minute == 0) ? " " + wav_min + "" : "");

                        // Unlike the number and date branches, the file name is set even when the
                        // clip lists are empty.
                        action.messFileName = Path.Combine("VairiabelFiles", nodeName + "-" + _wav_id.ToString() + ".wav");

                        if (justCheck) return;

                        using (IVR.WavInMemoryAssembler ms = new IVR.WavInMemoryAssembler(wavCombineResult, Path.Combine("WavNumbers", "en")))
                        {
                            if (ms.ms != null && ms.ms.Length > 44)
                            {
                                action.VariableMemoryStream = new MemoryStream();
                                ms.ms.Flush();
                                ms.ms.Position = 0;
                                ms.ms.CopyTo(action.VariableMemoryStream);
                                AssembledFileName = action.messFileName;
                            }
                        }
                    }
                }
            }

            // string
            if (actionVariable.ToUpper().StartsWith("S"))
            {

                // Strings have no clip mapping. In non-TTS mode only a marker beginning with NF-
                // is left in wavCombineResult, and no file name or audio is produced.
                numberStr = actionVariable.Remove(0, 1);

                if (action.UseTts)
                {
                    // Make result
                    action.messTtsText = actionVariable.Remove(0, 1);
                }
                else
                {
                    // not realized now...
                    wavCombineResult = "NF-STRING TYPE!";
                }
            }

        }

        /// <summary>
        /// Returns a space-separated list of bare clip file names relative to mWavPath, the same
        /// folder in which each clip's existence is checked.
        /// </summary>
        public string StringToWavSequence(string numberStr, string fileID, string mWavPath = "WavNumbers\\en")
        {
            string result = string.Empty;
            string[] retArr = new string[numberStr.Trim().Split(' ').Length];
            List<string> wavList = new List<string>();

            var numbersPrerecordedPaths = NumberToDigitsFilesDictionary.GetNumberWavFilesDictionary();

            // Splitting on single spaces turns runs of spaces into empty tokens, which are skipped
            // below. For example, "Twenty One" gives "20.wav 1.wav", and "Minus Five" gives
            // "NF-Minus 5.wav".
            foreach (var n in numberStr.Trim().Split(' '))
            {
                if (numbersPrerecordedPaths.ContainsKey(n))
                {
                    // Whether the recording exists decides whether a word yields a file name or
                    // an "NF-" marker.
                    if (File.Exists(Path.Combine(mWavPath, numbersPrerecordedPaths[n] + ".wav")))
                    {
                        // Each entry ends with a space, which the final Trim removes from the last
                        // one.
                        result += numbersPrerecordedPaths[n] + ".wav ";
                        wavList.Add(Path.Combine(mWavPath, numbersPrerecordedPaths[n] + ".wav"));
                    }
                    else
                    {
                        // A known word whose recording is missing is kept as an NF- marker, so the
                        // list shows what could not be voiced.
                        result += "NF-" + n + " ";
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(n))
                    {
                        result += "NF-" + n + " ";
                    }
                }
            }

            return result.Trim();
        }

        /// <summary>
        /// Round-trips the number through its string form, removes a minus sign into a "Minus "
        /// prefix, and spells the rest. For example, -45 gives "Minus Fourty Five " with the
        /// trailing space from ConvertToWords.
        /// </summary>
        public string NumberToString(double numeric)
        {
            string outStr = numeric.ToString();
            string tempString = "";


            try
            {
                string value = Convert.ToDouble(outStr).ToString();
                if (value.Contains("-"))
                {
                    tempString = "Minus ";
                    value = value.Substring(1, value.Length - 1);
                }
                else if (value == "0") Console.WriteLine("The number in currency format is \nZero Only");

                // Writes the property as well as returning it, so calling this method replaces
                // numberStr.
                numberStr = tempString + ConvertToWords(value);
            }
            catch (Exception e)
            {
                // On an exception the message is printed and the previous numberStr is returned
                // unchanged.
                Console.WriteLine(e.Message);
            }

            return numberStr;
        }

        /// <summary>
        /// Returns an empty string for 0 or anything outside 1 to 9; leading zeros are accepted, so
        /// "05" gives Five. Non-numeric input throws, and the callers' catch blocks handle that.
        /// </summary>
        private static String ones(String Number)
        {
            int _Number = Convert.ToInt32(Number);
            String name = "";
            switch (_Number)
            {

                case 1:
                    name = "One";
                    break;
                case 2:
                    name = "Two";
                    break;
                case 3:
                    name = "Three";
                    break;
                case 4:
                    name = "Four";
                    break;
                case 5:
                    name = "Five";
                    break;
                case 6:
                    name = "Six";
                    break;
                case 7:
                    name = "Seven";
                    break;
                case 8:
                    name = "Eight";
                    break;
                case 9:
                    name = "Nine";
                    break;
            }
            return name;
        }

        /// <summary>
        /// Handles exactly two-character strings from ConvertWholeNumber; for example, "45" falls
        /// to the default branch and becomes tens("40") + " " + ones("5"), which is "Fourty Five".
        /// </summary>
        private static String tens(String Number)
        {
            int _Number = Convert.ToInt32(Number);
            String name = null;
            switch (_Number)
            {

                case 10:
                    name = "Ten";
                    break;
                case 11:
                    name = "Eleven";
                    break;
                case 12:
                    name = "Twelve";
                    break;
                case 13:
                    name = "Thirteen";
                    break;
                case 14:
                    name = "Fourteen";
                    break;
                case 15:
                    name = "Fifteen";
                    break;
                case 16:
                    name = "Sixteen";
                    break;
                case 17:
                    name = "Seventeen";
                    break;
                case 18:
                    name = "Eighteen";
                    break;
                case 19:
                    name = "Nineteen";
                    break;
                case 20:
                    name = "Twenty";
                    break;
                case 30:
                    name = "Thirty";
                    break;
                case 40:
                    name = "Fourty";
                    break;
                case 50:
                    name = "Fifty";
                    break;
                case 60:
                    name = "Sixty";
                    break;
                case 70:
                    name = "Seventy";
                    break;
                case 80:
                    name = "Eighty";
                    break;
                case 90:
                    name = "Ninety";
                    break;
                default:
                    // For "05" the recursive tens("00") returns null, which concatenates as empty,
                    // giving " Five"; the caller trims the leading space.
                    if (_Number > 0)
                    {
                        name = tens(Number.Substring(0, 1) + "0") + " " + ones(Number.Substring(1));
                    }
                    break;
            }
            return name;
        }

        /// <summary>
        /// Splits the digit string into a leading group and the rest, names the group with its
        /// place word, and recurses on both parts. A zero value, or any exception, yields an empty
        /// string.
        /// </summary>
        private static String ConvertWholeNumber(String Number)
        {
            string word = "";
            try
            {
                bool beginsZero = false;//tests for 0XX
                bool isDone = false;//test if already translated
                double dblAmt = System.Convert.ToDouble(Number);
                if (dblAmt > 0)
                {//test for zero or digit zero in a nuemric
                    beginsZero = Number.StartsWith("0");

                    int numDigits = Number.Length;
                    int pos = 0;//store digit grouping
                    String place = "";//digit grouping name:hundres,thousand,etc...
                    // pos is the number of digits in the top group. A 3-digit number gives 1; 4, 5
                    // and 6 digits give 1, 2 and 3 for thousands; millions and billions work the
                    // same way.
                    switch (numDigits)
                    {
                        case 1://ones' range

                            word = ones(Number);
                            isDone = true;
                            break;
                        case 2://tens' range
                            word = tens(Number);
                            isDone = true;
                            break;
                        case 3://hundreds' range
                            pos = (numDigits % 3) + 1;
                            place = " Hundred ";
                            break;
                        case 4://thousands' range
                        case 5:
                        case 6:
                            pos = (numDigits % 4) + 1;
                            place = " Thousand ";
                            break;
                        case 7://millions' range
                        case 8:
                        case 9:
                            pos = (numDigits % 7) + 1;
                            place = " Million ";
                            break;
                        case 10://Billions's range
                        case 11:
                        case 12:

                            pos = (numDigits % 10) + 1;
                            place = " Billion ";
                            break;
                        // Numbers with more than 12 digits produce no words.
                        default:
                            isDone = true;
                            break;
                    }
                    if (!isDone)
                    {//if transalation is not done, continue..(recursion comes in now!!)
                        // A single leading "0" arises when a 3-digit group starts with zero; the
                        // else branch then drops the place word, so "050" gives "Fifty" rather
                        // than "Hundred Fifty".
                        if (Number.Substring(0, pos) != "0" && Number.Substring(pos) != "0")
                        {
                            try
                            {
                                // For example, "12345" gives pos 2 and becomes "Twelve" + "
                                // Thousand " + "Three Hundred Fourty Five".
                                word = ConvertWholeNumber(Number.Substring(0, pos)) + place + ConvertWholeNumber(Number.Substring(pos));
                            }
                            catch { }
                        }
                        else
                        {
                            word = ConvertWholeNumber(Number.Substring(0, pos)) + ConvertWholeNumber(Number.Substring(pos));
                        }
                    }

                    //ignore digit grouping names
                    if (word.Trim().Equals(place.Trim())) word = "";
                }



            }
            catch
            {
                ;
            }
            // The place words carry surrounding spaces, so trimming removes the ones left at the
            // ends.
            return word.Trim();
        }

        /// <summary>
        /// Produces "{whole} {and}{decimals}". For example, "12.5" gives "Twelve and Five", while
        /// "12" gives "Twelve " with a trailing space that later consumers trim.
        /// </summary>
        private static String ConvertToWords(String numb)
        {
            string val = "";
            String wholeNo = numb;
            String points = "";
            String andStr = "";
            String pointStr = "";
            try
            {
                // Only "." is treated as the decimal point, and a point in the first position is
                // not split off.
                int decimalPlace = numb.IndexOf(".");
                if (decimalPlace > 0)
                {
                    wholeNo = numb.Substring(0, decimalPlace);
                    points = numb.Substring(decimalPlace + 1);
                    // A zero fraction is not spoken. A fraction too long for Int32 throws here,
                    // and the catch then returns an empty string.
                    if (Convert.ToInt32(points) > 0)
                    {
                        andStr = "and";// just to separate whole numbers from points/cents
                        pointStr = ConvertDecimals(points);
                    }
                }
                // Zero is handled here because ConvertWholeNumber returns an empty string for a
                // zero value.
                String wholeWords = (Convert.ToDouble(wholeNo) == 0) ? "Zero" : ConvertWholeNumber(wholeNo).Trim();
                val = String.Format("{0} {1}{2}", wholeWords, andStr, pointStr);
            }
            catch { ; }
            return val;
        }
        /// <summary>
        /// Spells digits one by one, each preceded by a space, with 0 spoken as Zero because ones()
        /// gives nothing for it; for example, "05" gives " Zero Five".
        /// </summary>
        private static String ConvertDecimals(String number)
        {
            String cd = "", digit = "", engOne = "";
            for (int i = 0; i < number.Length; i++)
            {
                digit = number[i].ToString();
                if (digit.Equals("0"))
                {
                    engOne = "Zero";
                }
                else
                {
                    engOne = ones(digit);
                }
                cd += " " + engOne;
            }
            return cd;
        }

        //---------------------------------------------------
        // Date & time names
        public string DateToString(DateTime dt)
        {
            // Uses the nominative English long form: the month in guillemets, then the two-digit
            // day, then the year.
            return DateToTextLong(dt);
        }

        public string TimeToString(DateTime dt)
        {
            // The format uses 24-hour two-digit fields, so 9:05 in the evening becomes "21:05".
            return TimeToTextSimple(dt);
        }

        /// <summary>
        /// Day first, then the Genitive month name and the year; a non-empty _year text is appended
        /// after one space.
        /// </summary>
        public string DateToTextLong(DateTime _date, string _year)
        {
            return string.Format("«{0}» {1} {2}", _date.Day.ToString("D2"), MonthName(_date.Month, TextCase.Genitive), _date.Year.ToString()) + ((_year.Length != 0) ? " " : "") + _year;
        }
        /// <summary>
        /// Day 7 is written "07" by the D2 format and placed after the guillemet-wrapped month
        /// name.
        /// </summary>
        public string DateToTextLong(DateTime _date)
        {
            return string.Format("«{0}» {1} {2}", MonthName(_date.Month, TextCase.Nominative), _date.Day.ToString("D2"), _date.Year.ToString());
        }
        /// <summary>
        /// Combines the Roman numeral of the quarter with a fixed word and the year.
        /// </summary>
        public string DateToTextQuarter(DateTime _date)
        {
            return NumeralsRoman(DateQuarter(_date)) + " квартал" + " " + _date.Year.ToString();
        }
        public string DateToTextSimple(DateTime _date)
        {
            return string.Format("{0:dd.MM.yyyy}", _date);
        }

        public string TimeToTextSimple(DateTime _date)
        {
            return string.Format("{0:HH:mm}", _date);
        }

        /// <summary>
        /// Integer division groups months in threes: month 5 gives (4 / 3) + 1 = 2, and month 12
        /// gives 4.
        /// </summary>
        public int DateQuarter(DateTime _date)
        {
            return (_date.Month - 1) / 3 + 1;
        }

        /// <summary>
        /// Returns an empty string for a month outside 1 to 12 or for a case without a table.
        /// </summary>
        public string MonthName(int _month, TextCase _case)
        {
            string RetVal = "";

            if (_month > 0 && _month <= 12 && monthNames.ContainsKey(_case))
            {
                return monthNames[_case][_month];
            }

            return RetVal;
        }

        /// <summary>
        /// Covers only 1 to 4, the range DateQuarter produces; any other value gives an empty
        /// string.
        /// </summary>
        public string NumeralsRoman(int _number)
        {
            string RetVal = "";

            switch (_number)
            {
                case 1:
                    RetVal = "I";
                    break;
                case 2:
                    RetVal = "II";
                    break;
                case 3:
                    RetVal = "III";
                    break;
                case 4:
                    RetVal = "IV";
                    break;
            }

            return RetVal;
        }
        //---------------------------------------------------
    }
}

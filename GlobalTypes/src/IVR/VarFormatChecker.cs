/*
 * Checks a string of %-separated typed variables and returns one line of error text per piece.
 * CheckVariableFormat splits the string and separates each piece's type letter from its value,
 * allowing an optional leading number of one to three digits. GetIndexOfFirstLetter finds the
 * letter after such a number. CheckVariableValue then parses the value according to its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace GlobalTypes.IVR
{
    public class VarFormatChecker
    {

        /// <summary>
        /// The pattern is unanchored, but it is tested against "%" plus one split piece, so it
        /// matches only when the piece begins with a digit.
        /// </summary>
        private static Regex regex = new Regex(@"%[0-9]{1,3}");

        public static string CheckVariableFormat(string variableString)
        {
            // This case-sensitive check only asks whether any type letter appears anywhere in the
            // string, not whether each piece has one.
            if (!variableString.Contains("N") &&
                !variableString.Contains("M") &&
                !variableString.Contains("D") &&
                !variableString.Contains("T") &&
                !variableString.Contains("S"))
                return "Var Type not defined";


            var result = string.Empty;
            // Splitting "%N5%M3$USD" gives "", "N5" and "M3$USD". The empty piece produced by a
            // leading % is skipped.
            foreach (var actions in variableString.Split('%'))
            {
                var letter = string.Empty;
                var varValue = string.Empty;

                if (string.IsNullOrEmpty(actions))
                    continue;

                var matches = regex.Matches("%" + actions);
                if (matches.Count == 0)
                {
                    // Without a numeric prefix, the first character is the type: "N12" gives
                    // letter "N" and value "12". A lone "N" gives an empty value, which then fails
                    // to parse.
                    varValue = actions.Remove(0, 1);
                    letter = actions.Remove(1);
                }
                else
                {
                    // The scan starts after the first digit. For "12N5" it scans "2N5", finds N at
                    // index 1, and takes "5" as the value.
                    var indOfLetter = GetIndexOfFirstLetter(actions.Remove(0, 1));
                    // When no letter is found, GetIndexOfFirstLetter returns the scanned length,
                    // which is actions.Length - 1, as with "123".
                    if (indOfLetter == actions.Length - 1)
                    {
                        result += "Var Type not defined" + "\r\n";
                        continue;
                    }

                    letter = actions.Remove(0, 1)[indOfLetter].ToString();
                    varValue = actions.Remove(0, 1).Remove(0, indOfLetter + 1);
                }


                // Valid pieces still add a CRLF, so input with no errors returns only line breaks,
                // not an empty string.
                result += CheckVariableValue(letter, varValue) + "\r\n";




            }


            return result;
        }

        private static int GetIndexOfFirstLetter(string input)
        {
            var i = 0;
            foreach (var chr in input)
            {
                // char.IsLetter is never true for ':' or '-'. If no letter is found, the method
                // returns input.Length, which the caller reports as an undefined type.
                if (char.IsLetter(chr) && chr != ':' && chr != '-')
                    return i;
                i++;
            }

            return input.Length;
        }

        /// <summary>
        /// Returns an empty string when the value fits the type. S and any unknown letter accept
        /// every value. Parsing uses decimal and DateTime with the current culture.
        /// </summary>
        private static string CheckVariableValue(string firstLetter, string varValue)
        {
            switch (firstLetter)
            {
                case "N": 
                    decimal n = -1;
                    if (!decimal.TryParse(varValue, out n))
                    {
                        return "N_Error";
                    }
                    break;
                case "M":
                    {
                        // Everything from the first "$" on is treated as currency, so "12.5$USD"
                        // is checked as "12.5".
                        if (varValue.Contains("$"))
                        {
                            varValue = varValue.Remove(varValue.IndexOf("$"));
                        }

                        decimal n1 = -1;
                        if (!decimal.TryParse(varValue, out n1))
                        {
                            return "M_Error";
                        }
                    }
                    break;
                case "D":
                    DateTime d = DateTime.MinValue;
                    // A date must parse and fall in the current year or later, judged by the local
                    // clock.
                    if (!DateTime.TryParse(varValue,out d))
                    {
                        return "D_Error";
                    }
                    else if(d.Year < DateTime.Now.Year)
                    {
                        return "D_Error: Year is less than current!";
                    }
                    break;
                case "T":
                    {
                        DateTime t = DateTime.MinValue;
                        if (!DateTime.TryParse(varValue, out t))
                        {
                            return "T_Error";
                        }
                    }
                    break;
                case "S":
                    break;

                default:
                    break;
            }
            return string.Empty;
        }
    }
}

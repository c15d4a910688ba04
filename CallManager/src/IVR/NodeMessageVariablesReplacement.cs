/*
 * Fills %N placeholders in a node message with speech text built from the call's VariableString.
 * Each match is converted to a number. Values outside 1 to 100 are left as they are. A number
 * found in the list lookup wins over the N-th '%'-separated segment.
 */
using GlobalTypes.IVR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CallManager.IVR
{
    public class NodeMessageVariablesReplacement
    {
        /// <summary>
        /// Up to three digits are taken greedily, so "%1234" matches "%123".
        /// </summary>
        static Regex regex = new Regex(@"%[0-9]{1,3}");
        public static string ReplaceVariableWithValue(IVR ivr, string message, string nodeLanguage)
        {
            string replaceMessage = message;
            // Matches come from the original message, so a placeholder that appears twice is fully
            // replaced on its first match, and the later match finds nothing left.
            MatchCollection myMatch = regex.Matches(message);
            if (myMatch.Count > 0)
            {
                foreach (Match item in myMatch)
                {
                    int itemValue = Convert.ToInt16(item.Value.Remove(0, 1));
                    //Check is a number is correct ( from 1 to 100 )
                    if (itemValue < 1 || itemValue > 100)
                    {
                        continue;
                    }


                    if (!string.IsNullOrEmpty(ivr.call.VariableString))
                    {

                        string numberCombinedFromNumberList = CombineVariableMessages.GetItemNumberedVariableValue(ivr.call.VariableString, itemValue);
                        if (!string.IsNullOrEmpty(numberCombinedFromNumberList))
                        {
                            CombineVariableMessages combinedVarMsg = new CombineVariableMessages(numberCombinedFromNumberList, nodeLanguage);
                            replaceMessage = ReplacePlaceholder(replaceMessage, item.Value, combinedVarMsg.actionTtsMessage);
                        }
                        else
                            if (ivr.call.VariableString.Split('%').Length > itemValue)
                        {
                            CombineVariableMessages combinedVarMsg = new CombineVariableMessages(ivr.call.VariableString.Split('%')[itemValue], nodeLanguage);
                            replaceMessage = ReplacePlaceholder(replaceMessage, item.Value, combinedVarMsg.actionTtsMessage);
                        }
                        

                    }
                }
            }
            return replaceMessage;
        }

        /// <summary>
        /// The lookahead stops "%1" from also replacing the start of "%12". A 4-character
        /// placeholder such as "%100" cannot be followed by a digit captured by the same regex, so
        /// it gets no lookahead. The match evaluator inserts the value literally, so '$' in it is
        /// not treated as a substitution.
        /// </summary>
        private static string ReplacePlaceholder(string text, string placeholder, string value)
        {
            string pattern = Regex.Escape(placeholder) + (placeholder.Length < 4 ? "(?![0-9])" : "");
            return Regex.Replace(text, pattern, m => value);
        }
    }
}

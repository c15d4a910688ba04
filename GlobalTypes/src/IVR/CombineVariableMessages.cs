/*
 * Builds the spoken form of IVR variables through DynamicDataGetter. One constructor hands a whole
 * variable string to the getter and keeps the resulting TTS text. The other walks a node's
 * PlayVariable actions and takes each action's value from a '%'-tagged node variable string for
 * indexes 1–100, or from a local-variable dictionary for 101–200. It stores the getter's sound
 * result, file name and any combine failure in public fields. When several actions qualify,
 * actionTtsMessage and assembledVariableMessageFileName keep the last action's result, while
 * wavCombineResult accumulates messages.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GlobalTypes.IVR
{
    public class CombineVariableMessages
    {
        private IvrNodeBase node;

        private Dictionary<TextCase, string[]> monthNames = new Dictionary<TextCase, string[]>()
            {
                { TextCase.Nominative, new[]{"", "январь", "февраль", "март", "апрель", "май", "июнь", "июль", "август", "сентябрь", "октябрь", "ноябрь", "декабрь"} },
                { TextCase.Genitive, new[]{"", "января", "февраля", "марта", "апреля", "мая", "июня", "июля", "августа", "сентября", "октября", "ноября", "декабря"} }
            };

        /// <summary>
        /// Set from the action's VariableMale only when a value for that action is found in the
        /// node variable string.
        /// </summary>
        public Males male = Males.n;

        public string actionTtsMessage = string.Empty;

        public string assembledVariableMessageFileName = string.Empty;
        public string wavCombineResult = string.Empty;

        private static Regex regex = new Regex("%[0-9]{0,3}");
        /// <summary>
        /// A null or empty variable string leaves actionTtsMessage empty.
        /// </summary>
        public CombineVariableMessages(string variableString, string language)
        {
            if (!string.IsNullOrEmpty(variableString))
            {
                DynamicDataGetter ddg = new DynamicDataGetter();
                actionTtsMessage = ddg.AssembleMessageTtsDynamically(variableString, language);
            }
        }

        public CombineVariableMessages(IvrNodeBase node, string nodeVariableString, string ivrLocalVariable, Dictionary<string, string> ivrLocalVariables, bool justCheck = false)
        {
            this.node = node;
            foreach (var action in node.NodeActions)
            {
                if (action.actionType == IvrActions.PlayVariable)
                {
                    if (!string.IsNullOrEmpty(action.ActionVariable) || !string.IsNullOrEmpty(ivrLocalVariable))
                    {
                        // The index is the number after the variable's first character, so "%12"
                        // gives 12; a non-numeric remainder makes Convert throw. With an empty
                        // ActionVariable the index is 0, and neither range below applies.
                        int varIndex = string.IsNullOrEmpty(action.ActionVariable) ? 0 : Convert.ToInt16(action.ActionVariable.Remove(0, 1));

                        if (varIndex >= 1 && varIndex <= 100)
                        {
                            if (!string.IsNullOrEmpty(nodeVariableString))
                            {
                                // The tagged lookup runs first; if it finds nothing, the value
                                // falls back to the piece at position varIndex after splitting on
                                // '%', so "a%b%c" with index 2 gives "c".
                                string variableValue = GetItemNumberedVariableValue(nodeVariableString, varIndex);
                                if (!string.IsNullOrEmpty(variableValue))
                                {
                                    male = action.VariableMale;
                                }
                                else
                                {
                                    if (nodeVariableString.Split('%').Length > varIndex)
                                    {
                                        male = action.VariableMale;
                                        variableValue = nodeVariableString.Split('%')[varIndex];
                                    }
                                }

                                actionTtsMessage = GetVariableValue(variableValue);

                                DynamicDataGetter ddg = new DynamicDataGetter();
                                actionTtsMessage = ddg.AssemblySound(action, node.NodeName, variableValue, node.language, justCheck);
                                assembledVariableMessageFileName = ddg.numberStr;

                                if (!action.UseTts && !string.IsNullOrEmpty(action.messFileName))
                                {
                                    // A failure is recorded only for recorded-file actions, when
                                    // the combine result is empty or contains "NF-"; messages from
                                    // several actions are appended to each other.
                                    if (string.IsNullOrEmpty(ddg.wavCombineResult) || ddg.wavCombineResult.Contains("NF-"))
                                    {
                                        wavCombineResult = wavCombineResult + "Wav Files Not Combined " + ddg.wavCombineResult;
                                    }
                                }
                            }
                        }

                        if (varIndex >= 101 && varIndex <= 200)
                        {
                            // The dictionary is keyed by the full ActionVariable text, its prefix
                            // character included.
                            if (ivrLocalVariables != null && ivrLocalVariables.Count > 0 && ivrLocalVariables.ContainsKey(action.ActionVariable))
                            {
                                // The indexer is read only when the key is present.
                                string nodeVariableValue = ivrLocalVariables[action.ActionVariable];
                                DynamicDataGetter ddg = new DynamicDataGetter();
                                actionTtsMessage = ddg.AssemblySound(action, node.NodeName, nodeVariableValue, node.language, justCheck: false);
                                assembledVariableMessageFileName = ddg.numberStr;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Strips the type letter from a value, removing every occurrence of that letter and not
        /// only the first. For N the '$' signs are dropped and for M they become spaces, so "N12$5"
        /// gives "125" and "M3$50" gives "3 50". Values with no known prefix are returned
        /// unchanged.
        /// </summary>
        private string GetVariableValue(string varValue)
        {
            if (varValue.StartsWith("N"))
            {
                return varValue.Replace("N", "").Replace("$", "");
            }
            else if (varValue.StartsWith("M"))
            {
                return varValue.Replace("M", "").Replace("$", " ");
            }
            else if (varValue.StartsWith("D"))
            {
                return varValue.Replace("D", "");
            }
            else if (varValue.StartsWith("T"))
            {
                return varValue.Replace("T", "");
            }
            else if (varValue.StartsWith("S"))
            {
                return varValue.Replace("S", "");
            }
            return varValue;
        }

        /// <summary>
        /// Finds the tag "%&lt;varIndex&gt;" and returns the text after it up to the next '%'. For
        /// example, "%1Nab%2M5$0" with index 2 matches "%2" and returns "M5$0". The pattern takes
        /// up to three digits, so "%100" matches index 100; with no matching tag the result is an
        /// empty string.
        /// </summary>
        public static string GetItemNumberedVariableValue(string variableString, int varIndex)
        {
            MatchCollection matches = regex.Matches(variableString);
            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    if (match.Value.Remove(0, 1) == varIndex.ToString())
                    {
                        string correctVariableValue = variableString.Remove(0, match.Index + match.Length);
                        return correctVariableValue.Split('%')[0];                        
                    }                
                }
            }
            return string.Empty;
         }


    }

}

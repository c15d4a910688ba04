/*
 * Turns a typed IVR variable (number, money amount, date, time or string) into an assembled sound
 * result or text for speech synthesis. AssemblySound picks a branch from the variable's first
 * letter. When a combiner assembly for the language is loaded, it passes the work to
 * AssembleDynamically. That method builds the language's combiner by reflection and copies the
 * combiner's numberStr and wavCombineResult into this object's fields, so an instance keeps the
 * results of its most recent combiner call.
 */
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Queue.Item;
using LaNet.TCP.TcpConsole;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GlobalTypes.IVR
{
    public class DynamicDataGetter
    {
        /// <summary>
        /// Last value read from a combiner's numberStr. AssembleDynamically returns it, and
        /// AssemblySound passes it on as the assembled result.
        /// </summary>
        public string numberStr = string.Empty;
        /// <summary>
        /// Status text from the last AssembleDynamically call, or the marker set for an S variable
        /// without TTS. AssembleMessageTtsDynamically leaves it unchanged.
        /// </summary>
        public string wavCombineResult = string.Empty;
        /// <summary>
        /// Returns the assembled result, TTS text or an empty string, and may set
        /// action.messTtsText. The branches are separate ifs, but a variable starts with only one
        /// letter, so at most one runs. An empty variable matches none and returns empty, as does a
        /// value after the letter that fails to parse.
        /// </summary>
        public string AssemblySound(IvrAction action, string nodeName, string actionVariable, string language, bool justCheck = false)
        {
            var assembledFileName = string.Empty;

            // With a combiner loaded, its output is returned only in TTS mode; without TTS the
            // result is cleared. With no combiner, TTS mode falls back to the parsed number's
            // text.
            if (actionVariable.ToUpper().StartsWith("N"))
            {
                double number = 0;
                if (double.TryParse(actionVariable.Remove(0, 1), out number))
                {
                    var numberStr = string.Empty;
                    // Combiner assemblies are registered under the language code plus "xx". This
                    // check guards the lookup in AssembleDynamically.
                    if (AssemblyLoader.LangAssemblies.ContainsKey(language + "xx"))
                    {
                        assembledFileName = AssembleDynamically(action, nodeName, actionVariable, language, "", justCheck);
                        if (action.UseTts)
                        {
                            action.messTtsText = number.ToString();
                        }
                        else
                            assembledFileName = string.Empty;

                    }
                    else
                    {
                        if (action.UseTts)
                        {
                            action.messTtsText = number.ToString();
                            assembledFileName = action.messTtsText;
                        }
                    }
                }
            }
            if (actionVariable.ToUpper().StartsWith("M"))
            {
                var actValue = actionVariable;
                var actCurrency = string.Empty;
                double number = 0;

                // Splits off a currency suffix. For "M12.5$USD", actValue becomes "M12.5" and
                // actCurrency becomes " USD", with a leading space ready to append to the spoken
                // amount.
                if (actionVariable.Contains("$"))
                {
                    var indexOfCurrency = actionVariable.IndexOf("$");
                    actValue = actionVariable.Remove(indexOfCurrency);
                    actCurrency = " " + actionVariable.Remove(0, indexOfCurrency).Replace("$","");
                }


                if (double.TryParse(actValue.Remove(0, 1), out number))
                {
                    var numberStr = string.Empty;
                    if (AssemblyLoader.LangAssemblies.ContainsKey(language + "xx"))
                    {
                        // The combiner gets the amount without its currency suffix and the
                        // currency as a separate argument.
                        assembledFileName = AssembleDynamically(action, nodeName, actValue, language, actCurrency, justCheck);
 
                        TcpConsole.WriteLine(assembledFileName);
                        if (action.UseTts)
                        {
                            action.messTtsText = number.ToString() + actCurrency;
                        }
                        else
                        {
                            assembledFileName = string.Empty;
                        }
                    }
                    else
                    {
                        if (action.UseTts)
                        {
                            // The fallback text carries no currency, unlike the combiner path
                            // above.
                            action.messTtsText = number.ToString();
                            assembledFileName = action.messTtsText;
                        }
                    }
                }
            }
            if (actionVariable.ToUpper().StartsWith("D"))
            {
                DateTime date;
                if (DateTime.TryParse(actionVariable.Remove(0, 1), out date))
                {
                    var numberStr = string.Empty;
                    if (AssemblyLoader.LangAssemblies.ContainsKey(language + "xx"))
                    {
                        assembledFileName = AssembleDynamically(action, nodeName, actionVariable, language);
                        if (action.UseTts)
                        {
                            // For dates and times, the TTS text is the combiner's output itself,
                            // not the parsed value.
                            action.messTtsText = assembledFileName;
                        }
                        else
                            assembledFileName = string.Empty;

                    }
                    else
                    {
                        if (action.UseTts)
                        {
                            // date.Date sets the time to midnight, and ToString still formats that
                            // time using the current culture.
                            action.messTtsText = date.Date.ToString();
                            assembledFileName = action.messTtsText;
                        }
                    }
                }
            }
            if (actionVariable.ToUpper().StartsWith("T"))
            {
                DateTime date;
                if (DateTime.TryParse(actionVariable.Remove(0, 1), out date))
                {
                    var numberStr = string.Empty;
                    if (AssemblyLoader.LangAssemblies.ContainsKey(language + "xx"))
                    {
                        assembledFileName = AssembleDynamically(action, nodeName, actionVariable, language, "", justCheck);
                        if (action.UseTts)
                        {
                            action.messTtsText = assembledFileName;
                        }
                        else
                            assembledFileName = string.Empty;

                    }
                    else
                    {
                        if (action.UseTts)
                        {
                            // Speaks only hours and minutes, in the current culture's short time
                            // pattern.
                            action.messTtsText = date.ToShortTimeString();
                            assembledFileName = action.messTtsText;
                        }
                    }
                }
            }
            // String variables have no combiner path. In TTS mode the text after the letter is
            // spoken as-is; otherwise nothing is returned and wavCombineResult records a marker.
            if (actionVariable.ToUpper().StartsWith("S"))
            {
                if (action.UseTts)
                {
                    action.messTtsText = actionVariable.Remove(0, 1);
                    assembledFileName = action.messTtsText;
                }
                else
                {
                    assembledFileName = string.Empty;
                    wavCombineResult = "NF- STRING TYPE!";
                }
            }

            return assembledFileName;
        }


        /// <summary>
        /// Creates the combiner type "{language}xxCombiner.{language}xxCombiner" from the assembly
        /// registered under language plus "xx". For example, language "en" looks for
        /// "enxxCombiner.enxxCombiner". Returns empty if no matching constructor exists.
        /// </summary>
        private string AssembleDynamically(IvrAction action, string nodeName, string actionVariable, string language, string currency = "", bool justCheck = false)
        {
            // If the type is not found, GetType yields null, and the dynamic call on it throws a
            // RuntimeBinderException instead of returning empty.
            dynamic langCombinerType = AssemblyLoader.LangAssemblies[language + "xx"].GetType(language + "xxCombiner." + language + "xxCombiner");

            // The combiner must declare a constructor taking (IvrAction, string, string, string,
            // bool). The arguments below are passed as action, variable, node name, currency and
            // check flag, in that order.
            ConstructorInfo langCombiner = langCombinerType.GetConstructor(new Type[] { typeof(IvrAction), typeof(string), typeof(string), typeof(string), typeof(bool) });
            if (langCombiner != null)
            {


                // The variable now holds the created combiner. Because it is dynamic, numberStr
                // and wavCombineResult are bound at run time, and a missing member throws.
                langCombinerType = langCombiner.Invoke(new object[] { action, actionVariable, nodeName, currency, justCheck });
                if (langCombinerType != null)
                {
                    numberStr = langCombinerType.numberStr;
                    wavCombineResult = langCombinerType.wavCombineResult ;
                    return numberStr;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds TTS text using the same combiner type but its single-string constructor. Callers
        /// must make sure the language's assembly is registered, since no ContainsKey check
        /// precedes the lookup. Only numberStr is updated.
        /// </summary>
        public string AssembleMessageTtsDynamically(string actionVariable, string language)
        {
            dynamic langCombinerType = AssemblyLoader.LangAssemblies[language + "xx"].GetType(language + "xxCombiner." + language + "xxCombiner");

            ConstructorInfo langCombiner = langCombinerType.GetConstructor(new Type[] { typeof(string) });
            if (langCombiner != null)
            {


                langCombinerType = langCombiner.Invoke(new object[] { actionVariable });
                if (langCombinerType != null)
                {
                    numberStr = langCombinerType.numberStr;
                    return numberStr;
                }
            }
            return string.Empty;
        }

    }
}

/*
 * Converts each row of a DataTable into a QueueItem with its own options, info and call objects.
 * ImportQueue reads every column by name and uses a default when a cell is empty. It walks the
 * rows in order and checks each row's variables and named scenario; the result of each distinct
 * scenario check is cached for the rest of the call. A row becomes an item only when it has both a
 * callee and phones, and each added item is reported to TcpConsole and XlsxWorker. Any exception
 * stops the loop, logs it, stores its message in result and returns the items built so far.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Queue.Item;
using log4net;
using LaNet.TCP.TcpConsole;
using System.IO;
using Npgsql;
using GlobalTypes.IVR;

namespace GlobalTypes.Configurations
{
    /// <summary>
    /// Represents worker that helps to process Queue data.
    /// </summary>
    public class DataTableWorker
    {
        /// <summary>
        /// Log source named "datatableworker". The null-conditional calls below tolerate a null
        /// logger, but the scenario error paths call it directly.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// Error message of the last failed import.
        /// </summary>
        public string result = string.Empty;

        /// <summary>
        /// Initialize DataTableWorker class.
        /// </summary>
        public DataTableWorker()
        {
            logger = LogManager.GetLogger("datatableworker");
        }

        /// <summary>
        /// Import queue from DataTable object.
        /// </summary>
        /// <param name="queueTable">Computed DataTable with queue(XLSX sheet or DB table) values.</param>
        /// <param name="settings">Core settings. If core configured By DB request, null must be given.</param>
        /// <param name="server">True - вызов сервером, false - вызов клиентом.</param>
        public LaNet.ExtendedTypes.BlockingList<QueueItem> ImportQueue(DataTable queueTable,
            Settings settings, bool server = true)
        {
            // Handed to ItemWaveBasedScenarioSetter for every wav-based row. Its Count is printed
            // after the loop as the number of wav-based scenarios created.
            List<string> wav_based_scenarios = new List<string>();

            // Read once per import from the "Scenarios" folder under the application base
            // directory. The same list reference is then set on every item's options.
            List<string> scenario_list = GlobalTypes.Configurations.IVR.IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + "Scenarios");

            #region Scenarios check preload

            // Maps a scenario name to the error text its check produced. A valid scenario maps to
            // empty text, so later rows with the same name reuse the result instead of calling
            // CheckScenarioIsCorrect again.
            var scenario_errors_dictionary = new Dictionary<string, string>();

            #endregion

            // Returned from both the normal path and the catch block, so a failure partway through
            // still hands back the rows imported before it.
            LaNet.ExtendedTypes.BlockingList<QueueItem> q = new LaNet.ExtendedTypes.BlockingList<QueueItem>();

            try
            {
                // Counts every row, including rows skipped later. If row 2 is dropped for bad
                // variables, row 3 still gets OrderNumber 3.
                int i = 0;
                // Built once per import as day-month-year hour_minute_second, with no zero
                // padding. A start at 9:07:03 gives the time part "9_7_3".
                string defaultQueueName = "QUEUE_" + DateTime.Now.Day.ToString() + "-" + DateTime.Now.Month.ToString() + "-" +
                                        DateTime.Now.Year.ToString() + " " + DateTime.Now.Hour.ToString() + "_" + DateTime.Now.Minute.ToString()
                                        + "_" + DateTime.Now.Second.ToString();
                // Every column named below must exist, because DataRow throws ArgumentException
                // for an unknown name and that ends the whole import. A DBNull cell turns into an
                // empty string, so it takes the default branch.
                foreach (DataRow dr in queueTable.Rows)
                {
                    i++;

                    bool isWavBasedScenarioRequired = false;

                    string confirmTime = string.Empty;

                    PhoneKey confirmButton = PhoneKey.None;

                    List<PhoneKey> confirmButtons = new List<PhoneKey>();

                    // Every item starts idle with the Call action and a fresh Guid. Its nested
                    // objects are built next, each given the item itself.
                    QueueItem queueItem = new QueueItem
                    {
                        QueueItemAction = GlobalTypes.Queue.Item.QueueItemActions.Call,
                        QueueItemState = GlobalTypes.Queue.Item.QueueItemStates.idle,
                        ItemID = Guid.NewGuid(),
                        OrderNumber = i,
                    };

                    queueItem.QueueItemOptions = new QueueItemOptions(queueItem)
                    {
                        Scenarios = scenario_list
                    };

                    queueItem.QueueItemInfo = new QueueItemInfo(queueItem) 
                    { 
                      ItemPhones = new List<QueueItemPhone>(),
                      State = GlobalTypes.Call.CallResults.idle
                    };

                    queueItem.QueueItemCall = new GlobalTypes.Call.Call(queueItem)
                    {
                        CallAction = GlobalTypes.Call.CallControlAction.Call,
                        CallState = GlobalTypes.Call.CallStates.idle,
                        CallResult = GlobalTypes.Call.CallResults.idle,
                        IvrScenario = queueItem.QueueItemOptions.ScenarioName,
                        ResponseCode = -1,
                        Q850cause = 0,
                    };

                    #region callee

                    // An empty callee is stored as "", and the check after all columns then drops
                    // the item.
                    if (!string.IsNullOrEmpty(dr["callee"].ToString()))
                    {
                        queueItem.QueueItemInfo.CalleeName = dr["callee"].ToString();
                    }
                    else
                    {
                        queueItem.QueueItemInfo.CalleeName = "";
                    }

                    #endregion

                    #region phone

                    // Phones are kept as the raw cell text. As with the callee, an empty value
                    // makes the row be dropped at the end.
                    if (!string.IsNullOrEmpty(dr["phones"].ToString()))
                    {
                        queueItem.QueueItemInfo.ItemPhonesString = dr["phones"].ToString();
                    }
                    else
                    {
                        queueItem.QueueItemInfo.ItemPhonesString = "";
                    }

                    #endregion

                    #region queue

                    if (!string.IsNullOrEmpty(dr["queue"].ToString()))
                    {
                        queueItem.Queue = new GlobalTypes.Queue.Queue.QueueData
                        {
                            QueueName = dr["queue"].ToString(),
                        };
                    }
                    else
                    {
                        // Rows without a queue name get one timestamped name built when the import
                        // starts, so all such rows of one import land in the same queue.
                        queueItem.Queue = new GlobalTypes.Queue.Queue.QueueData
                        {
                            QueueName = defaultQueueName
                        };
                    }

                    #endregion

                    #region prefix

                    // The same prefix is written to both the info and the call object so the two
                    // stay equal.
                    if (!string.IsNullOrEmpty(dr["prefix"].ToString()))
                    {
                        queueItem.QueueItemInfo.Prefix = dr["prefix"].ToString();

                        queueItem.QueueItemCall.Prefix = dr["prefix"].ToString();
                    }
                    else
                    {
                        queueItem.QueueItemInfo.Prefix = "";

                        queueItem.QueueItemCall.Prefix = "";
                    }

                    #endregion

                    #region group

                    // Rows without a group fall into "GROUP 1".
                    if (!string.IsNullOrEmpty(dr["groupname"].ToString()))
                    {
                        queueItem.QueueItemInfo.Group = dr["groupname"].ToString();
                    }
                    else
                    {
                        queueItem.QueueItemInfo.Group = "GROUP 1";
                    }

                    #endregion

                    #region priority

                    if (!string.IsNullOrEmpty(dr["priority"].ToString()))
                    {
                        // Convert.ToInt16 throws on text that isn't a number or a value outside
                        // -32768..32767. Such a cell aborts the whole import through the catch
                        // block, not just this row.
                        queueItem.QueueItemInfo.Priority = Convert.ToInt16(dr["priority"]);
                    }
                    else
                    {
                        queueItem.QueueItemInfo.Priority = 0;
                    }

                    #endregion

                    #region variables

                    if (!string.IsNullOrEmpty(dr["variables"].ToString()))
                    {
                        // CheckVariableFormat returns error text, and an empty result means the
                        // format is valid. CRLF is removed first, so a result made only of line
                        // breaks also counts as valid.
                        var check_var_string_parametrs = GlobalTypes.IVR.VarFormatChecker.CheckVariableFormat(dr["variables"].ToString()).Replace("\r\n", "");

                        if (string.IsNullOrEmpty(check_var_string_parametrs))
                        {
                            queueItem.QueueItemInfo.VariablesString = dr["variables"].ToString();

                            queueItem.QueueItemCall.VariableString = queueItem.QueueItemInfo.VariablesString;
                        }
                        else
                        {
                            // A row with malformed variables is logged, disposed and skipped. Its
                            // row number has already been used by i.
                            logger?.Error("Import queue from database error. Wrong variable format: " + check_var_string_parametrs);

                            queueItem.Dispose();

                            continue;
                        }
                    }
                    else
                    {
                        queueItem.QueueItemInfo.VariablesString = "";
                    }

                    #endregion

                    #region ringTime

                    if (!string.IsNullOrEmpty(dr["ringtime"].ToString()))
                    {
                        queueItem.QueueItemOptions.RingTime = Convert.ToInt32(dr["ringtime"]);
                    }
                    else
                    {
                        // Without settings, the built-in defaults are 30 for ring time, 60 for
                        // pause time and 3 for tries.
                        queueItem.QueueItemOptions.RingTime = settings != null ? settings.DefaultRingTime : 30;
                    }

                    #endregion

                    #region pauseTime

                    if (!string.IsNullOrEmpty(dr["pausetime"].ToString()))
                    {
                        queueItem.QueueItemOptions.RepeatPauseTime = Convert.ToInt32(dr["pausetime"]);
                    }
                    else
                    {
                        queueItem.QueueItemOptions.RepeatPauseTime = settings != null ? settings.DefaultPauseTime : 60;
                    }

                    #endregion

                    #region scenario



                    if (!string.IsNullOrEmpty(dr["scenario"].ToString()))
                    {
                        // confirmTime holds the trimmed scenario cell. For wav-based rows, the
                        // same text is later passed to ItemWaveBasedScenarioSetter.
                        confirmTime = dr["scenario"].ToString().Trim();

                        // Any text containing ".wav" marks a wav-based scenario. In that case
                        // ScenarioName is not set here and no scenario check runs.
                        if (!confirmTime.Contains(".wav"))
                        {
                            queueItem.QueueItemOptions.ScenarioName = confirmTime;

                            isWavBasedScenarioRequired = false;

                            if (scenario_errors_dictionary.ContainsKey(confirmTime))
                            {
                                // A cached name appends its stored error text. The item is marked
                                // incompatible only when that text is not empty.
                                queueItem.ScenarioErrorTooltip += scenario_errors_dictionary[confirmTime];
                                queueItem.UncompatibleScenario = !string.IsNullOrEmpty(queueItem.ScenarioErrorTooltip) ? true : false;
                            }
                            else
                            {
                                // Runs only for the first row using this scenario name in this
                                // import. A non-empty failure list marks the item, stores the
                                // failures and appends their description to the tooltip.
                                var failures = Helpers.CheckScenarioIsCorrect(confirmTime, settings);

                                queueItem.UncompatibleScenario = failures.Count > 0 ? true : false;
                                if (queueItem.UncompatibleScenario)
                                {
                                    queueItem.Failures = failures;
                                    queueItem.ScenarioErrorTooltip += Helpers.GetScenarioFailureDescription(failures);

                                    logger.Error("Item " + queueItem.QueueItemInfo.CalleeName + ": " + queueItem.QueueItemInfo.ItemPhonesString +
                                        "  scenario error: " + queueItem.ScenarioErrorTooltip);
                                }
                                // Stores the outcome even for a valid scenario, where the tooltip
                                // may be empty, so that later rows skip the check.
                                if (!scenario_errors_dictionary.ContainsKey(confirmTime))
                                {
                                    scenario_errors_dictionary.Add(confirmTime, queueItem.ScenarioErrorTooltip);
                                }
                            }
                        }
                        else
                        {
                            isWavBasedScenarioRequired = true;
                        }
                    }
                    else
                    {
                        // An empty scenario cell selects "default" without any check.
                        queueItem.QueueItemOptions.ScenarioName = "default";
                    }

                    #endregion

                    #region attempts

                    if (!string.IsNullOrEmpty(dr["attempts"].ToString()))
                    {
                        // Tries and OriginalTries start equal. Both come from the cell, or from
                        // settings (or 3) when it is empty.
                        queueItem.QueueItemOptions.Tries = Convert.ToInt32(dr["attempts"]);
                        queueItem.QueueItemOptions.OriginalTries = Convert.ToInt32(dr["attempts"]);
                    }
                    else
                    {
                        queueItem.QueueItemOptions.Tries = settings != null ? settings.DefaultTries : 3;
                        queueItem.QueueItemOptions.OriginalTries = settings != null ? settings.DefaultTries : 3;
                    }

                    #endregion

                    #region listenPercents

                    if (!string.IsNullOrEmpty(dr["listenpercents"].ToString()))
                    {
                        // The value passes through Convert.ToInt32, so text such as "75.5" throws
                        // and aborts the import. The same percent goes to both the options and the
                        // call.
                        queueItem.QueueItemOptions.MinListenedPercent = Convert.ToDouble(Convert.ToInt32(dr["listenpercents"]));

                        queueItem.QueueItemCall.MinimumPercent = Convert.ToDouble(Convert.ToInt32(dr["listenpercents"]));
                    }
                    else
                    {
                        queueItem.QueueItemOptions.MinListenedPercent = 80;

                        queueItem.QueueItemCall.MinimumPercent = 80;
                    }

                    #endregion

                    #region confirmButton

                    // Confirm keys are parsed only for wav-based rows. For other scenarios the
                    // cell is read but ignored, and ConfirmButton keeps its default.
                    if (!string.IsNullOrEmpty(dr["confirmbutton"].ToString()))
                    {
                        if (isWavBasedScenarioRequired) // Create scenario based on wav files
                        {
                            // The text is upper-cased before the symbols are replaced, so the
                            // inserted "Star" and "Hash" keep their casing. For example, "#,*"
                            // becomes "Hash,Star".
                            queueItem.QueueItemOptions.ConfirmButton = dr["confirmbutton"].ToString().ToUpper()
                            .Replace("*", "Star").Replace("#", "Hash");

                            // Each comma-separated part that parses as a PhoneKey is collected.
                            // Parts that don't parse are dropped silently.
                            foreach (string s in queueItem.QueueItemOptions.ConfirmButton.Split(','))
                            {
                                if (Enum.TryParse(s, out PhoneKey key))
                                {
                                    confirmButtons.Add(key);
                                }
                            }

                            // When no part parsed, the whole text is tried as a single key before
                            // the cell is treated as wrongly formatted.
                            if (confirmButtons.Count == 0)
                            {
                                if (Enum.TryParse(queueItem.QueueItemOptions.ConfirmButton, out PhoneKey onlyOne))
                                {
                                    confirmButton = onlyOne;

                                    // Once a confirm key is known, the minimum listened percent is
                                    // replaced by 1000, overriding the listenpercents cell or its
                                    // default of 80.
                                    queueItem.QueueItemOptions.MinListenedPercent = 1000;

                                    queueItem.QueueItemCall.MinimumPercent = 1000;
                                }
                                else // wrong dataformat in Confirm Button cell
                                {
                                    // An unparsable cell clears ConfirmButton and leaves the
                                    // listened percent as it was.
                                    queueItem.QueueItemOptions.ConfirmButton = string.Empty;

                                    confirmButton = PhoneKey.None;
                                }
                            }
                            else
                            {
                                queueItem.QueueItemOptions.MinListenedPercent = 1000;

                                queueItem.QueueItemCall.MinimumPercent = 1000;
                            }
                        }
                        else // confirm button will be set in already created scenario (scenario for all lists)
                        {
                        }
                    }
                    else
                    {
                        queueItem.QueueItemOptions.ConfirmButton = string.Empty;
                        confirmButton = PhoneKey.None;
                    }
                    #endregion

                    #region itemStart

                    if (!string.IsNullOrEmpty(dr["itemstart"].ToString()))
                    {
                        // The start is kept as raw text. An empty cell uses the current time,
                        // formatted with the current culture.
                        queueItem.QueueItemStartStr = dr["itemstart"].ToString();
                    }
                    else
                    {
                        queueItem.QueueItemStartStr = DateTime.Now.ToString();
                    }

                    #endregion

                    #region isRecordRequired

                    if (!string.IsNullOrEmpty(dr["isrecordrequired"].ToString()))
                    {
                        bool isrecordrequired = false;

                        // bool.TryParse accepts "true" or "false" in any letter case. Any other
                        // text goes to the "1" check below.
                        if (bool.TryParse(dr["isrecordrequired"].ToString(), out isrecordrequired))
                        {
                            queueItem.QueueItemOptions.RecordRequired = isrecordrequired ? 1 : 0;

                            queueItem.QueueItemCall.RecordRequired = isrecordrequired;

                            if (isrecordrequired && settings != null)
                            {
                                // Like the "1" branch below, the folder is only created when
                                // settings are given.
                                if (!System.IO.Directory.Exists(settings.RecordsPath + "\\" + queueItem.Queue.QueueName))
                                {
                                    // Records go to RecordsPath\QueueName. The folder is created
                                    // here during import, one per queue name.
                                    System.IO.Directory.CreateDirectory(settings.RecordsPath + "\\" + queueItem.Queue.QueueName);
                                } //Create queue folder, if it doesn't exist
                            }
                        }
                        else
                        {
                            // Apart from true/false, only the exact text "1" turns recording on.
                            // Any other value such as "yes" or "0" turns it off.
                            if (dr["isrecordrequired"].ToString() == "1")
                            {
                                queueItem.QueueItemOptions.RecordRequired = 1;

                                queueItem.QueueItemCall.RecordRequired = true;

                                if (settings != null)
                                {
                                    if (!System.IO.Directory.Exists(settings.RecordsPath + "\\" + queueItem.Queue.QueueName))
                                    {
                                        System.IO.Directory.CreateDirectory(settings.RecordsPath + "\\" + queueItem.Queue.QueueName);
                                    } //Create queue folder, if it doesn't exist
                                }
                            }
                            else
                            {
                                queueItem.QueueItemOptions.RecordRequired = 0;

                                queueItem.QueueItemCall.RecordRequired = false;
                            }
                        }
                    }
                    else
                    {
                        queueItem.QueueItemOptions.RecordRequired = 0;

                        queueItem.QueueItemCall.RecordRequired = false;
                    }

                    #endregion

                    #region requestid

                    // RequestId uses three values: the parsed number, 0 for text that isn't a
                    // number, and -1 for an empty cell. "abc" gives 0, and "" gives -1.
                    if (!string.IsNullOrEmpty(dr["requestid"].ToString())) // requestId is not null or empty
                    {
                        long rid = 0;

                        if (long.TryParse(dr["requestid"].ToString(), out rid))
                        {
                            queueItem.QueueItemInfo.RequestId = rid;
                        }
                        else
                        {
                            queueItem.QueueItemInfo.RequestId = 0; //Not a number requestid - set it as 0
                        }
                    }
                    else
                    {
                        queueItem.QueueItemInfo.RequestId = -1; //Nothing has been given as requestid - set it as -1
                    }

                    #endregion

                    #region Creating custom scenario

                    // A wav-based scenario is only created when settings are given and ask for it.
                    if (isWavBasedScenarioRequired && settings != null && settings.IsScenarioHasToBeCreated)
                    {
                        // Receives the trimmed scenario cell, the parsed confirm key or keys, the
                        // shared list of created wav-based scenarios, and whether the caller is
                        // the server.
                        var setter = new ItemWaveBasedScenarioSetter();
                        setter.SetScenario(queueItem, confirmButton, confirmButtons, confirmTime, wav_based_scenarios, server);
                    }
                    else // Not wave based scenario
                    {
                        // Rows that are not wav-based, and wav-based rows when settings are absent
                        // or don't ask for creation, are checked by VarAssemlyChecker. A non-empty
                        // wavCombineResult, ignoring CRLF, counts as an assembly error.
                        GlobalTypes.IVR.VarAssemlyChecker vchek = new GlobalTypes.IVR.VarAssemlyChecker(queueItem);

                        if(vchek.wavCombineResult != null && !string.IsNullOrEmpty(vchek.wavCombineResult.Replace("\r\n","")))
                        {
                            queueItem.ScenarioErrorTooltip += "Variable Assembly Error: " + vchek.wavCombineResult + "; ";

                            queueItem.UncompatibleScenario = true;

                            // Adds 501 to whatever ErrorCode the item already holds rather than
                            // replacing it.
                            queueItem.ErrorCode += 501;

                            logger.Error("Item " + queueItem.QueueItemInfo.CalleeName + ": " + queueItem.QueueItemInfo.ItemPhonesString
                                + " " + queueItem.ScenarioErrorTooltip);
                        }
                    }
                    #endregion

                    // Only the callee and phones are required. Items with scenario or variable
                    // assembly errors are still added, marked by UncompatibleScenario and their
                    // tooltip.
                    if (!string.IsNullOrEmpty(queueItem.QueueItemInfo.CalleeName) && !string.IsNullOrEmpty(queueItem.QueueItemInfo.ItemPhonesString))
                    {
                        q.Add(queueItem); // Queue item is valid - import it.
                        // "Nr." is the zero-based row index in the table. The event below receives
                        // the one-based position in q, and the two differ once any row has been
                        // skipped.
                        TcpConsole.Write($"Nr.: {queueTable.Rows.IndexOf(dr)} Item created: Callee: {queueItem.QueueItemInfo.CalleeName} " +
                                        $"Phones: {queueItem.QueueItemInfo.ItemPhonesString}\r\n");
                        // The event gets three strings in this order: the position, the scenario
                        // error tooltip and the item's Guid.
                        XlsxWorker.On_EventItemAdded(new string[] {
                            (q.IndexOf(queueItem) + 1).ToString(),
                            queueItem.ScenarioErrorTooltip,
                            queueItem.ItemID.ToString()
                        });
                    }
                    else
                    {
                        // The item is disposed because it never entered q.
                        logger?.Error("Import queue from database error. Set wav based scenario.\r\nCallee or callee phone aren't defined.");

                        queueItem.Dispose();
                    }
                }

                // Printed only when the loop finishes; the catch path skips it.
                TcpConsole.WriteLine($"{wav_based_scenarios.Count.ToString()} based on wav files scenaroios created.");

                return q;
            }
            catch (Exception e)
            {
                logger?.Error($"Import queue from datatable error.{e?.ToString()}");
                // Only the exception message is kept. result is never cleared on success, so an
                // earlier failure's message stays on this instance after a later clean import.
                result = e.Message;

                return q;
            }
        }
    }
}

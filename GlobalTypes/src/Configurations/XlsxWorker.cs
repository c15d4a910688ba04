/*
 * Moves call queues between a BlockingList of QueueItem objects and the first worksheet of an XLSX
 * workbook using ClosedXML, in both directions. SetHeaders fixes fifteen column names.
 * SaveQueueToXlsx writes them in row 1 with one item per row below. ImportQueue reads a sheet
 * whose row 1 holds those names: it matches columns by header text, fills defaults for blank
 * cells, checks each row's scenario and variables, and keeps only rows with a callee and phone.
 * SoundsOfWavBasedScenarios and AppendItems use the same layout by position, and every method
 * reassigns the shared workbook field.
 */
namespace GlobalTypes.Configurations
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using ClosedXML.Excel;

    using GlobalTypes.Configurations.AppSettings;
    using GlobalTypes.Configurations.IVR;
    using GlobalTypes.IVR;
    using GlobalTypes.Queue.Item;
    using GlobalTypes.Queue.Queue;

    using LaNet.ExtendedTypes;
    using LaNet.TCP.TcpConsole;

    using log4net;

    /// <summary>
    /// This class works with XLSX queue files format.
    /// We use OpenXml standard.
    /// </summary>
    public class XlsxWorker
    {
        #region Constants and Fields

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly ILog logger;

        /// <summary>
        /// The settings.
        /// </summary>
        private Settings settings;

        /// <summary>
        /// The result.
        /// </summary>
        public string result = string.Empty;

        /// <summary>
        /// The workbook.
        /// </summary>
        public XLWorkbook workbook;

        /// <summary>
        /// The new scenarios.
        /// </summary>
        public List<string> newScenarios;

        #endregion

        #region events

        /// <summary>
        /// The event item added.
        /// </summary>
        public static event ItemAddedHandler EventItemAdded;

        /// <summary>
        /// Raises the static EventItemAdded for callers outside ImportQueue, which raises the same
        /// event directly. Because the event is static, a handler subscribed once receives items
        /// from every XlsxWorker instance. With no subscriber the call does nothing.
        /// </summary>
        public static void On_EventItemAdded(string[] itemDescriptions)
        {
            if (EventItemAdded != null)
            {
                EventItemAdded(itemDescriptions);
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XlsxWorker"/> class.
        /// </summary>
        /// <param name="settings">
        /// The settings.
        /// </param>
        public XlsxWorker(Settings settings = null)
        {
            // Every instance gets the log4net logger named "xlsxworker", which ImportQueue uses
            // for scenario and variable-assembly errors.
            logger = LogManager.GetLogger("xlsxworker");
            // Settings may stay null here, because ImportQueue reads the settings passed to it as
            // a parameter, not this field.
            this.settings = settings;
            // The only place result is cleared, apart from its initializer. A message left by an
            // earlier failed call stays until it is overwritten, so read it right after the call
            // that may have set it.
            result = string.Empty;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// The save queue to xlsx.
        /// </summary>
        /// <param name="queueItems">
        /// The queue items.
        /// </param>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        public void SaveQueueToXlsx(BlockingList<QueueItem> queueItems, string fileName = "queue.xlsx")
        {
            // Each call replaces the workbook field, and the using block disposes the workbook
            // when the method ends, whether the save succeeded or not.
            using (workbook = new XLWorkbook())
            {
                workbook.AddWorksheet("Queue", 1);
                // ImportQueue finds columns by this exact header text, so renaming a header here
                // stops older saved files from being read back into that field.
                string[] headers = SetHeaders();

                // add headers
                for (int j = 0; j < headers.Length; j++)
                {
                    // Header cells are forced to text and centered in row 1, and data rows start
                    // at row 2.
                    workbook.Worksheet(1).Cell(1, j + 1).DataType = XLDataType.Text;
                    workbook.Worksheet(1).Cell(1, j + 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                    workbook.Worksheet(1).Cell(1, j + 1).Value = headers[j];
                    // This sets the worksheet's column width to 25, so repeating it for each
                    // header gives the same result as setting it once.
                    workbook.Worksheet(1).ColumnWidth = 25;
                }

                // add values
                int rowNumber = 1;
                // Rows follow the list's enumeration order. rowNumber is increased before writing,
                // so the first item lands in row 2, right under the headers.
                foreach (QueueItem queueItem in queueItems)
                {
                    rowNumber++;

                    for (int j = 0; j < headers.Length; j++)
                    {
                        // Each header listed by SetHeaders has a case here.
                        switch (headers[j])
                        {
                            case "CALLEENAME":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemInfo.CalleeName;
                                break;
                            case "REQUESTID":
                                // Numeric fields are written as their ToString text, and
                                // ImportQueue parses them back with long.TryParse, int.TryParse or
                                // Convert.
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemInfo.RequestId.ToString();
                                break;
                            case "ITEMPHONESSTRING":
                                // The phone cell is set to text before its value is written, so a
                                // number with a leading zero keeps it. When reading files where
                                // the zero was lost, ImportQueue can restore it through
                                // RestoreZero.
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).DataType = XLDataType.Text;
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemInfo.ItemPhonesString;
                                break;
                            case "PREFIX":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemInfo.Prefix;
                                break;
                            case "GROUP":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemInfo.Group;
                                break;
                            case "PRIORITY":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemInfo.Priority.ToString();
                                break;
                            case "VARIABLESSTRING":
                                // Commas in the variables string become semicolons in the exported
                                // cell, which is then marked as text.
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemInfo.VariablesString.Replace(",", ";");
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).DataType = XLDataType.Text;
                                break;
                            case "RINGTIME":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemOptions.RingTime.ToString();
                                break;
                            case "REPEATPAUSETIME":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemOptions.RepeatPauseTime.ToString();
                                break;
                            case "SCENARIONAME":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemOptions.ScenarioName;
                                break;
                            case "TRIES":
                                // OriginalTries is written, not the current Tries, so a reimported
                                // item starts again with the full count: ImportQueue sets both
                                // Tries and OriginalTries from this cell.
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemOptions.OriginalTries.ToString();
                                break;
                            case "MINLISTENEDPERCENT":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemOptions.MinListenedPercent.ToString();
                                break;
                            case "CONFIRMBUTTON":
                                // Nothing is written for a null or empty button, or one whose
                                // lower-case text contains "none". The cell stays blank, and
                                // ImportQueue treats a blank cell as no confirm button.
                                if (!string.IsNullOrEmpty(queueItem.QueueItemOptions.ConfirmButton) && !queueItem.QueueItemOptions.ConfirmButton.ToLower().Contains("none"))
                                {
                                    workbook.Worksheet(1).Cell(rowNumber, j + 1).DataType = XLDataType.Text;
                                    // Key names are turned back into keypad symbols and the value
                                    // is wrapped in double quotes, so Star,Hash is written as
                                    // "*,#" including the quotes. ImportQueue trims the quotes and
                                    // reverses the replacement.
                                    workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = "\"" + queueItem.QueueItemOptions.ConfirmButton.Replace("Star", "*").Replace("Hash", "#") + "\"";
                                }

                                break;
                            case "QUEUEITEMSTARTSTR":
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemStartStr;
                                break;
                            case "RECORD":
                                // RecordRequired is written through ToString. ImportQueue reads it
                                // with int.TryParse, where any non-zero number turns recording on.
                                workbook.Worksheet(1).Cell(rowNumber, j + 1).Value = queueItem.QueueItemOptions.RecordRequired.ToString();

                                break;
                        }
                    }
                }

                // Only the save step is guarded. A failure here leaves its message in result and
                // the method returns normally, while exceptions thrown while filling cells reach
                // the caller.
                try
                {
                    workbook.SaveAs(fileName);
                }
                catch (Exception exc)
                {
                    result = exc.Message;
                }
            }
        }

        /// <summary>
        /// The import queue.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <param name="settings"></param>
        /// <param name="server">passed to the wav based scenario setter</param>
        /// <returns>
        /// The <see cref="BlockingList"/>.
        /// </returns>
        public BlockingList<QueueItem> ImportQueue(string fileName, Settings settings, bool server = true)
        {
            // Per-import cache from scenario name to the outcome of its first check, so each
            // distinct name is checked once however many rows use it. Keys compare
            // case-sensitively, so names differing only in case are checked separately.
            Dictionary<string, ScenarioShortData> scenarioErrorTooltips = new Dictionary<string, ScenarioShortData>();
            BlockingList<QueueItem> queueItems = new BlockingList<QueueItem>();
            try
            {
                // The workbook field is replaced and disposed at the end of the block. Only the
                // first worksheet is read, with row 1 taken as the header row.
                using (workbook = new XLWorkbook(fileName))
                {
                    int rowsCount = 0;
                    int columnsCount = 0;
                    // LastRowUsed returns null on an empty sheet. The NullReferenceException that
                    // follows is caught below and turns into null plus a message in result.
                    rowsCount = workbook.Worksheet(1).LastRowUsed().RowNumber();
                    // Every column up to the last used one is compared with the header names.
                    // Columns with an unknown or blank header match no case and are ignored.
                    columnsCount = workbook.Worksheet(1).LastColumnUsed().ColumnNumber();

                    // IsWavBasedScenario and currentScenarioName live outside the row loop. They
                    // carry the SCENARIONAME result into the step after the column loop, and a row
                    // without that column keeps the previous row's values.
                    bool IsWavBasedScenario = false;
                    string currentScenarioName = string.Empty;

                    PhoneKey confirmButton = PhoneKey.None;
                    List<PhoneKey> confirmButtons = new List<PhoneKey>();
                    List<string> newWavBasedScenarios = new List<string>();
                    // The scenario list is read once per import from the Scenarios folder under
                    // the application base directory, and the same list object is given to every
                    // item.
                    List<string> scenarios = IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + "Scenarios");

                    // Data rows start at 2. Blank rows between used rows are still visited, and
                    // are dropped near the end because their name and phone come out empty.
                    for (int z = 2; z <= rowsCount; z++)
                    {
                        // errorCode is reset for each row and is stored in the scenario cache when
                        // a scenario name is first seen. A cached 10 therefore comes from that
                        // row's variable check, not from the scenario.
                        int errorCode = 0;
                       DateTime beforeItem = DateTime.Now;

                        // Confirm-button state is reset for each row because the CONFIRMBUTTON
                        // case only fills it for wave-based scenarios. Otherwise a previous row's
                        // keys would reach the scenario setter.
                        confirmButtons = new List<PhoneKey>();
                        confirmButton = PhoneKey.None;

                        // OrderNumber is the sheet row minus the header, so it keeps gaps where
                        // rows are dropped. The queue name is the file name without extension,
                        // then the import time as day-month-year and hour_minute_second, all but
                        // the year padded to two digits; calls.xlsx read at 09:07:03 gives a name
                        // ending in " 09_07_03".
                        QueueItem queueItem = new QueueItem
                                                  {
                                                      QueueItemAction = QueueItemActions.Call, 
                                                      QueueItemState = QueueItemStates.idle, 
                                                      ItemID = Guid.NewGuid(), 
                                                      OrderNumber = z - 1, 
                                                      Queue =
                                                          new QueueData
                                                              {
                                                                  QueueName =
                                                                      Path.GetFileNameWithoutExtension(fileName) + "_"
                                                                      + DateTime.Now.Day.ToString().PadLeft(2, '0') + "-"
                                                                      + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-"
                                                                      + DateTime.Now.Year + " " + DateTime.Now.Hour.ToString().PadLeft(2, '0') + "_"
                                                                      + DateTime.Now.Minute.ToString().PadLeft(2, '0') + "_"
                                                                      + DateTime.Now.Second.ToString().PadLeft(2, '0')
                                                              }
                                                  };
                        // Options are created before Info and Call, and get the shared scenario
                        // list.
                        queueItem.QueueItemOptions = new QueueItemOptions(queueItem);
                        queueItem.QueueItemOptions.Scenarios = scenarios;
                        queueItem.QueueItemInfo = new QueueItemInfo(queueItem)
                                                      {
                                                          ItemPhones = new List<QueueItemPhone>(),
                                                          State = GlobalTypes.Call.CallResults.idle
                                                      };
                        // IvrScenario copies ScenarioName as it stands before any column is read,
                        // so it does not pick up the value the SCENARIONAME case assigns later.
                        queueItem.QueueItemCall = new GlobalTypes.Call.Call(queueItem)
                                                      {
                                                          CallAction = GlobalTypes.Call.CallControlAction.Call, 
                                                          CallState = GlobalTypes.Call.CallStates.idle, 
                                                          CallResult =
                                                              GlobalTypes.Call.CallResults
                                                              .idle, 
                                                          IvrScenario = queueItem.QueueItemOptions.ScenarioName, 
                                                          ResponseCode = -1, 
                                                          Q850cause = 0
                                                      };
                        // This and the other timing lines only print elapsed milliseconds to the
                        // console. They change no item data.
                        Console.WriteLine(@"Item Creation Time: " + (DateTime.Now - beforeItem).TotalMilliseconds);

                        for (int y = 1; y <= columnsCount; y++)
                        {
                            beforeItem = DateTime.Now;
                            // Columns are matched by exact header text, so their order in the file
                            // is free, and a column missing from the sheet leaves its field as the
                            // constructors set it. Some cases depend on earlier ones
                            // (CONFIRMBUTTON reads the flag set by SCENARIONAME and overrides
                            // MINLISTENEDPERCENT), which holds for the SetHeaders order.
                            switch (workbook.Worksheet(1).Cell(1, y).Value.ToString())
                            {
                                case "CALLEENAME":
                                    {
                                        if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                        {
                                            queueItem.QueueItemInfo.CalleeName = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                        }
                                        else
                                        {
                                            queueItem.QueueItemInfo.CalleeName = string.Empty;
                                        }
                                    }

                                    break;

                                case "ITEMPHONESSTRING":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        string phone = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                        // With RestoreZero on, a phone that lost its leading zero
                                        // in a numeric cell gets it back, so 501234567 becomes
                                        // 0501234567. A value that already starts with 0 is kept
                                        // as it is.
                                        if (!phone.StartsWith("0") && settings.RestoreZero)
                                        {
                                            queueItem.QueueItemInfo.ItemPhonesString = "0" + phone;
                                        }
                                        else
                                        {
                                            queueItem.QueueItemInfo.ItemPhonesString = phone;
                                        }
                                    }
                                    else
                                    {
                                        queueItem.QueueItemInfo.ItemPhonesString = string.Empty;
                                    }

                                    break;

                                case "PREFIX":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        queueItem.QueueItemInfo.Prefix = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                        // The prefix is stored on both the info and the call
                                        // object so the two agree, and a blank cell clears both.
                                        queueItem.QueueItemCall.Prefix = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                    }
                                    else
                                    {
                                        queueItem.QueueItemInfo.Prefix = string.Empty;
                                        queueItem.QueueItemCall.Prefix = string.Empty;
                                    }

                                    break;

                                case "GROUP":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        queueItem.QueueItemInfo.Group = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                    }
                                    else
                                    {
                                        // A blank group cell puts the item in "GROUP 1".
                                        queueItem.QueueItemInfo.Group = "GROUP 1";
                                    }

                                    break;

                                case "PRIORITY":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        // Text that Convert.ToInt16 cannot handle throws here. The
                                        // outer catch then turns the whole import into null, and
                                        // the same applies to the Convert calls for ring time,
                                        // pause, tries and percent.
                                        queueItem.QueueItemInfo.Priority = Convert.ToInt16(workbook.Worksheet(1).Cell(z, y).Value);
                                    }
                                    else
                                    {
                                        queueItem.QueueItemInfo.Priority = 0;
                                    }

                                    break;

                                case "VARIABLESSTRING":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        // VarFormatChecker returns the problems it found as text,
                                        // and anything left after removing line breaks counts as
                                        // an error. The item then gets ErrorCode 10 (assigned, not
                                        // added) and is marked incompatible, but the raw value is
                                        // still stored.
                                        string s = VarFormatChecker.CheckVariableFormat(workbook.Worksheet(1).Cell(z, y).Value.ToString());
                                        if (!string.IsNullOrEmpty(s.Replace("\r\n", string.Empty)))
                                        {
                                            errorCode = 10;
                                            queueItem.ScenarioErrorTooltip = queueItem.ScenarioErrorTooltip + "Variable Format Error: " + s + "; ";
                                            queueItem.UncompatibleScenario = true;
                                            queueItem.ErrorCode = 10;
                                        }

                                        queueItem.QueueItemInfo.VariablesString = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                    }
                                    else
                                    {
                                        queueItem.QueueItemInfo.VariablesString = string.Empty;
                                    }

                                    // The call object always receives the final variables string,
                                    // whether it is blank or not.
                                    queueItem.QueueItemCall.VariableString = queueItem.QueueItemInfo.VariablesString;
                                    break;

                                case "RINGTIME":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        queueItem.QueueItemOptions.RingTime = Convert.ToInt32(workbook.Worksheet(1).Cell(z, y).Value);
                                    }
                                    else
                                    {
                                        // A blank ring time falls back to the settings default, or
                                        // 30 when no settings were passed. Pause time and tries
                                        // follow the same pattern with 60 and 3.
                                        queueItem.QueueItemOptions.RingTime = settings != null ? settings.DefaultRingTime : 30;
                                    }

                                    break;

                                case "REPEATPAUSETIME":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        queueItem.QueueItemOptions.RepeatPauseTime = Convert.ToInt32(workbook.Worksheet(1).Cell(z, y).Value);
                                    }
                                    else
                                    {
                                        queueItem.QueueItemOptions.RepeatPauseTime = settings != null ? settings.DefaultPauseTime : 60;
                                    }

                                    break;

                                case "SCENARIONAME":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        currentScenarioName = workbook.Worksheet(1).Cell(z, y).Value.ToString();

                                        // A name without an extension is treated as a prepared
                                        // scenario. A name with one, such as greeting.wav, is
                                        // taken as a sound file.
                                        if (string.IsNullOrEmpty(Path.GetExtension(currentScenarioName)))
                                        {
                                            queueItem.QueueItemOptions.ScenarioName = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                            queueItem.QueueItemOptions.ViewScenarioName = currentScenarioName;
                                            IsWavBasedScenario = false;

                                            // On a cache hit only the confirm buttons are always
                                            // copied. The cached tooltip and one error point are
                                            // added only when the cached code is neither 0 (no
                                            // scenario failure) nor 10 (set by the first row's
                                            // variable check, not by the scenario).
                                            if (scenarioErrorTooltips.ContainsKey(currentScenarioName))
                                            {
                                                queueItem.QueueItemOptions.ConfirmButton = scenarioErrorTooltips[currentScenarioName].ConfirmationButtons;

                                                // scenario errors that are not caused by accessibility conditions i.e format errors, WAV-based scenario is missing, incorrect control block
                                                if (scenarioErrorTooltips[currentScenarioName].ErrorCode != 10
                                                    && scenarioErrorTooltips[currentScenarioName].ErrorCode != 0)
                                                {
                                                    queueItem.ScenarioErrorTooltip += scenarioErrorTooltips[currentScenarioName]
                                                                                     .ScenarioErrorTooltip;
                                                    queueItem.UncompatibleScenario = !string.IsNullOrEmpty(queueItem.ScenarioErrorTooltip); // disable item if scenario is uncompatible or scenario error occured
                                                    queueItem.ErrorCode += queueItem.UncompatibleScenario ? 1 : 0;
                                                }
                                            }
                                            else
                                            {
                                                // First time this name is seen: the scenario is
                                                // checked against the settings and its confirmation
                                                // buttons are read. UncompatibleScenario may already
                                                // be true here from a variable error on the same
                                                // row.
                                                List<WavFileFailure> failures =
                                                    Helpers.CheckScenarioIsCorrect(currentScenarioName, settings);

                                                queueItem.UncompatibleScenario = queueItem.UncompatibleScenario
                                                                                 || failures.Count > 0;

                                                string confirmationButtons =
                                                    Helpers.GetScenarioConfirmationButtons(
                                                        queueItem.QueueItemOptions.ScenarioName);

                                                queueItem.QueueItemOptions.ConfirmButton = confirmationButtons;
                                                if (queueItem.UncompatibleScenario)
                                                {
                                                    queueItem.Failures = failures;

                                                    // errorCode becomes 1 if the scenario itself failed,
                                                    // or 0 if the row is incompatible only through its
                                                    // variables, replacing any 10 set above. ErrorCode
                                                    // is added to, so a row with both problems ends at
                                                    // 11.
                                                    errorCode = failures.Count > 0 ? 1 : 0;

                                                    queueItem.ScenarioErrorTooltip += Helpers.GetScenarioFailureDescription(failures)
                                                                                     + "; ";

                                                    queueItem.ErrorCode += errorCode;

                                                    logger.Error(
                                                        $"Item {queueItem.QueueItemInfo.CalleeName}: {queueItem.QueueItemInfo.ItemPhonesString}  scenario error: {queueItem.ScenarioErrorTooltip}");
                                                }

                                                // remember scenario warning
                                                if (!scenarioErrorTooltips.ContainsKey(currentScenarioName))
                                                {
                                                    // The cache entry stores this row's tooltip, buttons
                                                    // and percent text. PercentsToListen uses
                                                    // MinListenedPercent as it stands now, because the
                                                    // SetHeaders order reads SCENARIONAME before
                                                    // MINLISTENEDPERCENT.
                                                    var data = new ScenarioShortData
                                                                   {
                                                                       ScenarioErrorTooltip =
                                                                           queueItem.ScenarioErrorTooltip, 
                                                                       ConfirmationButtons =
                                                                           queueItem.QueueItemOptions.ConfirmButton, 
                                                                       PercentsToListen =
                                                                           queueItem.QueueItemOptions.MinListenedPercent
                                                                           + "%", 
                                                                       ErrorCode = errorCode
                                                                   };

                                                    scenarioErrorTooltips.Add(currentScenarioName, data);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With IsScenarioHasToBeCreated on, a scenario is
                                            // generated from the sound file after all columns are
                                            // read. Otherwise the file name is used as the
                                            // scenario name as it is.
                                            if (settings.IsScenarioHasToBeCreated)
                                            {
                                                IsWavBasedScenario = true;
                                            }
                                            else
                                            {
                                                queueItem.QueueItemOptions.ScenarioName = workbook.Worksheet(1).Cell(z, y).Value.ToString();

                                                queueItem.QueueItemOptions.ViewScenarioName = workbook
                                                    .Worksheet(1)
                                                    .Cell(z, y)
                                                    .Value.ToString();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A blank scenario cell becomes "default".
                                        // IsWavBasedScenario is cleared so an earlier row's value does not carry over.
                                        queueItem.QueueItemOptions.ScenarioName = "default";
                                        IsWavBasedScenario = false;
                                    }

                                    break;

                                case "TRIES":
                                    {
                                        if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                        {
                                            // Tries and OriginalTries start with the same value
                                            // from the cell.
                                            queueItem.QueueItemOptions.Tries = Convert.ToInt32(workbook.Worksheet(1).Cell(z, y).Value);
                                            queueItem.QueueItemOptions.OriginalTries = Convert.ToInt32(workbook.Worksheet(1).Cell(z, y).Value);
                                        }
                                        else
                                        {
                                            queueItem.QueueItemOptions.Tries = settings != null ? settings.DefaultTries : 3;
                                            queueItem.QueueItemOptions.OriginalTries = settings != null ? settings.DefaultTries : 3;
                                        }
                                    }

                                    break;

                                case "MINLISTENEDPERCENT":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        // The options and the call get the same whole-number
                                        // percent, and a blank cell gives 80. For wave-based rows
                                        // with a valid confirm button, the CONFIRMBUTTON case
                                        // later overwrites both with 1000.
                                        queueItem.QueueItemOptions.MinListenedPercent =
                                            Convert.ToDouble(Convert.ToInt32(workbook.Worksheet(1).Cell(z, y).Value));
                                        queueItem.QueueItemCall.MinimumPercent =
                                            Convert.ToDouble(Convert.ToInt32(workbook.Worksheet(1).Cell(z, y).Value));
                                    }
                                    else
                                    {
                                        queueItem.QueueItemOptions.MinListenedPercent = 80;
                                        queueItem.QueueItemCall.MinimumPercent = 80;
                                    }

                                    break;

                                case "CONFIRMBUTTON":
                                    // Confirm keys are read from the sheet only for wave-based
                                    // scenarios that will be created. Other rows take their
                                    // buttons from the scenario check or the cache, and ignore
                                    // this column.
                                    if (IsWavBasedScenario)
                                    {
                                        if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                        {
                                            // Quotes written by SaveQueueToXlsx are trimmed and
                                            // keypad symbols mapped back to key names, so "*,#"
                                            // with quotes becomes Star,Hash.
                                            if (workbook.Worksheet(1).Cell(z, y).Value.ToString().Contains('"'))
                                            {
                                                queueItem.QueueItemOptions.ConfirmButton =
                                                    workbook.Worksheet(1)
                                                        .Cell(z, y)
                                                        .Value.ToString()
                                                        .TrimStart('"')
                                                        .TrimEnd('"')
                                                        .Replace("*", "Star")
                                                        .Replace("#", "Hash");
                                            }
                                            else
                                            {
                                                queueItem.QueueItemOptions.ConfirmButton =
                                                    workbook.Worksheet(1)
                                                        .Cell(z, y)
                                                        .Value.ToString()
                                                        .Replace("*", "Star")
                                                        .Replace("#", "Hash");
                                            }

                                            // Each comma-separated part that parses as a PhoneKey
                                            // with Enum.TryParse goes into confirmButtons. Parts
                                            // that do not parse are dropped without error.
                                            string[] confirmStrings =
                                                queueItem.QueueItemOptions.ConfirmButton.Split(',');

                                            for (int i = 0; i < confirmStrings.Length; i++)
                                            {
                                                string confrimString = confirmStrings[i];
                                                PhoneKey ok;
                                                if (Enum.TryParse(confrimString, out ok))
                                                {
                                                    confirmButtons.Add(ok);
                                                }
                                            }


                                            // When no part parsed, the whole text is tried as one
                                            // key. If that also fails, the button is cleared, so
                                            // an unknown value means no confirmation rather than
                                            // an error.
                                            if (confirmButtons.Count == 0)
                                            {
                                                PhoneKey phoneKey = PhoneKey.None;
                                                if (Enum.TryParse(queueItem.QueueItemOptions.ConfirmButton, out phoneKey))
                                                {
                                                    // A single key goes into confirmButton with
                                                    // confirmButtons left empty, while a parsed list
                                                    // leaves confirmButton as None. Both are passed to
                                                    // ItemWaveBasedScenarioSetter.
                                                    confirmButton = phoneKey;

                                                    // 1000 percent to listen, the complete scenario
                                                    queueItem.QueueItemOptions.MinListenedPercent = 1000;
                                                    queueItem.QueueItemCall.MinimumPercent = 1000;
                                                }
                                                else
                                                {
                                                    queueItem.QueueItemOptions.ConfirmButton = string.Empty;
                                                    confirmButton = PhoneKey.None;
                                                }
                                            }
                                            else
                                            {
                                                // 1000 percent to listen, the complete scenario
                                                queueItem.QueueItemOptions.MinListenedPercent = 1000;
                                                queueItem.QueueItemCall.MinimumPercent = 1000;
                                            }
                                        }
                                        else
                                        {
                                            queueItem.QueueItemOptions.ConfirmButton = string.Empty;
                                            confirmButton = PhoneKey.None;
                                        }
                                    }

                                    break;

                                case "QUEUEITEMSTARTSTR":
                                {
                                        if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                        {
                                            queueItem.QueueItemStartStr = workbook.Worksheet(1).Cell(z, y).Value.ToString();
                                        }
                                        else
                                        {
                                            // A blank start cell becomes the current time,
                                            // formatted with the current culture's default date
                                            // and time format.
                                            queueItem.QueueItemStartStr = DateTime.Now.ToString();
                                        }
                                    }

                                    break;

                                case "REQUESTID":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        // This local result hides the field of the same name, so
                                        // the field's error message is untouched. A numeric value
                                        // is kept, non-numeric text such as 12a gives -1, and a
                                        // blank cell gives 0.
                                        long result = 0;

                                        if (long.TryParse(workbook.Worksheet(1).Cell(z, y).Value.ToString(), out result))
                                        {
                                            queueItem.QueueItemInfo.RequestId = result;
                                        }
                                        else
                                        {
                                            queueItem.QueueItemInfo.RequestId = -1;
                                        }
                                    }
                                    else
                                    {
                                        queueItem.QueueItemInfo.RequestId = 0;
                                    }

                                    break;

                                case "RECORD":
                                    if (!string.IsNullOrEmpty(workbook.Worksheet(1).Cell(z, y).Value.ToString()))
                                    {
                                        int recordInt = 0;
                                        if (int.TryParse(workbook.Worksheet(1).Cell(z, y).Value.ToString(), out recordInt))
                                        {
                                            // Any non-zero integer turns recording on, so 5 gives
                                            // 1 and true. Non-integer text leaves both fields as
                                            // the constructors set them, and a blank cell turns
                                            // recording off.
                                            queueItem.QueueItemOptions.RecordRequired = recordInt == 0 ? 0 : 1;
                                            queueItem.QueueItemCall.RecordRequired = (recordInt == 0 ? 0 : 1) != 0;
                                        }
                                    }
                                    else
                                    {
                                        queueItem.QueueItemOptions.RecordRequired = 0;
                                        queueItem.QueueItemCall.RecordRequired = false;
                                    }

                                    break;
                            }
                        }

                        // Unlike the other timing lines, this one goes to TcpConsole rather than
                        // the local console.
                        TcpConsole.WriteLine(@"Fields Process Time: " + (DateTime.Now - beforeItem).TotalMilliseconds);

                        beforeItem = DateTime.Now;

                        // After all columns are read, a wave-based row has its scenario built from
                        // the sound file and its confirm key data. The setter receives the shared
                        // newWavBasedScenarios list, whose final count is reported below; other
                        // rows have their variables checked for assembly.
                        if (IsWavBasedScenario && settings.IsScenarioHasToBeCreated)
                        {
                            var itemWaveBasedScenarioSetter = new ItemWaveBasedScenarioSetter();
                            itemWaveBasedScenarioSetter.SetScenario(queueItem, confirmButton, confirmButtons, currentScenarioName, newWavBasedScenarios, server);
                        }
                        else
                        {
                            var checker = new VarAssemlyChecker(queueItem);
                            // A non-empty wavCombineResult (ignoring line breaks) marks the item
                            // incompatible and adds 501 to its ErrorCode, on top of any 10 or 1
                            // already there.
                            if (checker.wavCombineResult != null && !string.IsNullOrEmpty(checker.wavCombineResult.Replace("\r\n", string.Empty)))
                            {
                                queueItem.ScenarioErrorTooltip = queueItem.ScenarioErrorTooltip + "Variable Assembly Error: " + checker.wavCombineResult + "; ";
                                queueItem.UncompatibleScenario = true;
                                queueItem.ErrorCode += 501;
                               logger.Error($"Item {queueItem.QueueItemInfo.CalleeName}: {queueItem.QueueItemInfo.ItemPhonesString} {queueItem.ScenarioErrorTooltip}");

                                Console.WriteLine($"Item {queueItem.QueueItemInfo.CalleeName}: {queueItem.QueueItemInfo.ItemPhonesString} {queueItem.ScenarioErrorTooltip}");
                            }
                        }

                        Console.WriteLine(@"Check or Set Wav Based Scenario Time: " + (DateTime.Now - beforeItem).TotalMilliseconds);
                        beforeItem = DateTime.Now;
                        // Only rows with both a callee name and phone text are queued, and the
                        // rest, including blank rows, are disposed. The event receives the item's
                        // 1-based position in the list, its error tooltip (possibly empty) and its
                        // id, all as strings.
                        if (!string.IsNullOrEmpty(queueItem.QueueItemInfo.CalleeName) &&
                            !string.IsNullOrEmpty(queueItem.QueueItemInfo.ItemPhonesString))
                        {
                            queueItems.Add(queueItem);

                            TcpConsole.Write($"Nr.: {z} Item created from XLSX: Callee: {queueItem.QueueItemInfo.CalleeName} Phones: {queueItem.QueueItemInfo.ItemPhonesString} Scenario: {queueItem.QueueItemOptions.ScenarioName}\r\n");

                            EventItemAdded?.Invoke(new[] {
                                    (queueItems.IndexOf(queueItem) + 1).ToString(), queueItem.ScenarioErrorTooltip,
                                    queueItem.ItemID.ToString() });
                        }
                        else
                        {
                            queueItem.Dispose();
                        }

                        Console.WriteLine(@"Item Add and Event Firing Time: " + (DateTime.Now - beforeItem).TotalMilliseconds);
                    }

                    TcpConsole.WriteLine($"Based on wav files scenaroios  created: { newWavBasedScenarios.Count }");
                    // newScenarios is replaced only when the import succeeds. After a failure it
                    // keeps the list from the previous import.
                    this.newScenarios = newWavBasedScenarios;
                    // The normal exit returns from inside the using block. The return after the
                    // catch is reached only through an exception, with queueItems then null.
                    return queueItems;
                }
            }
            catch (Exception exc)
            {
                // On failure null is returned, as for a file that cannot be read, and result
                // tells why.
                result = exc.Message;
                queueItems = null;
            }

            return queueItems;
        }

        /// <summary>
        /// Gets all scenario names with file extensions from .xlsx file. One name can be entered a few times.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <returns>
        /// The <see cref="List"/>.
        /// </returns>
        public List<string> SoundsOfWavBasedScenarios(string fileName)
        {
            // Collects the sound-file names used as scenarios. Unlike ImportQueue this method has
            // no catch, so an unreadable file or an empty sheet, where LastRowUsed returns null,
            // throws to the caller.
            var soundsOfScenarios = new List<string>();
            using (workbook = new XLWorkbook(fileName))
            {
                var rowsCount = workbook.Worksheet(1).LastRowUsed().RowNumber();
                var columnsCount = workbook.Worksheet(1).LastColumnUsed().ColumnNumber();

                var currentScenarioName = string.Empty;
                for (var z = 2; z <= rowsCount; z++)
                {
                    for (var y = 1; y <= columnsCount; y++)
                    {
                        // For each row, only the first column headed SCENARIONAME is read, because
                        // of the break that follows.
                        if (workbook.Worksheet(1).Cell(1, y).Value.ToString() == "SCENARIONAME")
                        {
                            currentScenarioName = workbook.Worksheet(1).Cell(z, y).Value.ToString();

                            var name = Path.GetExtension(currentScenarioName);
                            if (!string.IsNullOrEmpty(name))
                            {
                                // The extension is compared without its dot against
                                // AudioExts.Exts, so greeting.wav is kept when wav is listed
                                // there. Names without an extension are prepared scenarios and are
                                // skipped.
                                if (AudioExts.Exts.Contains(name.Remove(0, 1)))
                                {
                                    // Each name is kept once, using a case-sensitive comparison,
                                    // so rows a.wav, a.wav and b give just a.wav.
                                    if (!soundsOfScenarios.Contains(currentScenarioName))
                                    {
                                        soundsOfScenarios.Add(currentScenarioName);
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
            }

            return soundsOfScenarios;
        }

        /// <summary>
        /// The append items.
        /// </summary>
        /// <param name="originFileName">
        /// The origin file name.
        /// </param>
        /// <param name="appendedFileName">
        /// The appended file name.
        /// </param>
        public void AppendItems(string originFileName, string appendedFileName)
        {
            int countOfOriginFile = 0;
            int countOfAppendedFile = 0;

            int columnsCount = 0;
            try
            {
                // The origin workbook goes into the workbook field and is overwritten on disk
                // below. Only the appended workbook is scoped by using.
                workbook = new XLWorkbook(originFileName);
                // countOfOriginFile is the origin's last used row, header included, and appended
                // rows are placed right after it.
                countOfOriginFile = workbook.Worksheet(1).LastRowUsed().RowNumber();

                // Only as many columns as the origin uses are copied, by position rather than by
                // header, so the appended file needs the same column order. Columns beyond that
                // count are dropped.
                columnsCount = workbook.Worksheet(1).LastColumnUsed().ColumnNumber();
                using (var appendedWookBook = new XLWorkbook(appendedFileName))
                {
                    countOfAppendedFile = appendedWookBook.Worksheet(1).LastRowUsed().RowNumber();

                    // The appended header row is skipped: its row 2 goes to countOfOriginFile + 1.
                    // An origin using rows 1 to 10 with appended rows 2 to 5 fills rows 11 to 14.
                    for (int z = 2; z <= countOfAppendedFile; z++)
                    {
                        for (int y = 1; y <= columnsCount; y++)
                        {
                            workbook.Worksheet(1).Cell(z + countOfOriginFile - 1, y).Value =
                                appendedWookBook.Worksheet(1).Cell(z, y);
                        }
                    }

                    try
                    {
                        // The origin file is saved in place. Both a save failure and any earlier
                        // failure end up only in result.
                        workbook.SaveAs(originFileName);
                    }
                    catch (Exception exc)
                    {
                        result = exc.Message;
                    }
                }
            }
            catch (Exception exc)
            {
                result = exc.Message;
            }
        }

        /// <summary>
        /// The set headers.
        /// </summary>
        /// <returns>
        /// The <see cref="T:string[]"/>.
        /// </returns>
        public static string[] SetHeaders()
        {
            // This order is the column layout written by SaveQueueToXlsx. For files it wrote, it
            // is also the order in which ImportQueue handles columns, which matters because
            // CONFIRMBUTTON must come after SCENARIONAME and MINLISTENEDPERCENT. A new array is
            // built on each call.
            var headers = new List<string>
                              {
                                  "CALLEENAME", "ITEMPHONESSTRING", "GROUP", "PRIORITY", "VARIABLESSTRING", 
                                  "PREFIX", "RINGTIME", "REPEATPAUSETIME", "SCENARIONAME", "TRIES", 
                                  "MINLISTENEDPERCENT", "CONFIRMBUTTON", "QUEUEITEMSTARTSTR", "REQUESTID",
                                  "RECORD"
                              };
            return headers.ToArray();
        }

        #endregion
    }
}

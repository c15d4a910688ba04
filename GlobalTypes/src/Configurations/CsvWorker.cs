/*
 * Converts call-queue items between delimited text files and QueueItem objects, and hands any
 * ".xlsx" path to XlsxWorker instead. SaveToCSV writes a fixed set of columns, ImportQueue reads
 * rows back into new items, CheckFile checks the first two columns of each row, and ReadCsv and
 * SoundsOfWavBasedScenarios scan a file without building items. All state is static and shared
 * across calls: ciSeparator and replaceDelimiter control splitting, settings is set only by the
 * constructor, and ImportQueue leaves its outcome in result and newScenarios for the caller to
 * read afterwards. Constructing a CsvWorker after changing ciSeparator is what re-derives
 * replaceDelimiter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GlobalTypes.Configurations.AppSettings;
using System.Text;
using GlobalTypes.Queue.Item;
using LaNet.ExtendedTypes;
using LumenWorks.Framework.IO.Csv;
using System.Reflection;
using GlobalTypes.Attributes;
using log4net;
using GlobalTypes.IVR;
using LaNet.TCP.TcpConsole;
using GlobalTypes.Configurations.IVR;

namespace GlobalTypes.Configurations
{
    /// <summary>
    /// Every member except the constructor is static, so an instance only serves to refresh the
    /// shared settings, result and replaceDelimiter fields.
    /// </summary>
    public class CsvWorker
    {
        /// <summary>
        /// Logger shared by all calls; ImportQueue writes variable assembly errors to it.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(CsvWorker));
        /// <summary>
        /// Column count of the last header line read by GetFields; it is overwritten on each
        /// CheckFile call.
        /// </summary>
        private static int fields = 0;
        /// <summary>
        /// Кол-во Имен полей
        /// </summary>
        private static string[] fieldNames;
        /// <summary>
        /// Replaced with a new list at the start of each CheckFile call, so a list returned earlier
        /// is not changed by a later check.
        /// </summary>
        private static List<CsvErrorDescriiption> errorList;
        /// <summary>
        /// Объект содержащий настройки
        /// </summary>
        private static Settings settings;
        /// <summary>
        /// Разделитель в CSV-файле
        /// </summary>
        public static char ciSeparator = ',';
        /// <summary>
        /// Разделитель который можно использовать вместо разделителя в csv, если его нужно применить к поелю
        /// </summary>
        private static char replaceDelimiter = ';';
        /// <summary>
        /// Stores the settings statically, so they also govern later static calls such as the xlsx
        /// branch of SaveToCSV; until a CsvWorker is built that field stays null.
        /// </summary>
        public CsvWorker(Settings _settings)
        {
            // Clears the outcome text left by a previous ImportQueue, since result is static and
            // otherwise keeps its last value.
            result = string.Empty;
            settings = _settings;
            // Picks whichever of ',' and ';' is not the column separator as the substitute
            // character; for any other separator the previous substitute is kept.
            if (ciSeparator == ',')
            {
                replaceDelimiter = ';';
            }

            if (ciSeparator == ';')
            {
                replaceDelimiter = ',';
            }
        }
        /// <summary>
        /// Формирует заголовок Csv файла 
        /// </summary>
        /// <returns></returns>
        public static string[] SetHeaders()
        {
            // The order of these thirteen names fixes both the header line and the column order of
            // every row written by SaveToCSV; RECORD, which ImportQueue understands, is not among
            // them.
            List<String> nameList = new List<string>() { "CALLEENAME", "ITEMPHONESSTRING", "GROUP", "PRIORITY", "VARIABLESSTRING", "PREFIX", "RINGTIME", "REPEATPAUSETIME", "SCENARIONAME", "TRIES", "MINLISTENEDPERCENT", "CONFIRMBUTTON", "QUEUEITEMSTARTSTR" };


            return nameList.ToArray();
        } /// <summary>
          /// Формирует заголовок Csv файла 
          /// </summary>
          /// <returns></returns>
        public static string SetHeaders(QueueItem item)
        {

            // Builds a header from the item's public properties by reflection: properties marked
            // CsvIgnore are dropped, and QueueItemInfo and QueueItemOptions are replaced by their
            // own non-ignored properties, so nested values appear as flat columns. Names follow
            // reflection order, which .NET does not guarantee to match declaration order.
            PropertyInfo[] props = item.GetType().GetProperties();
            List<string> propsName = new List<string>();
            for (int i = 0; i < props.Length; i++)
            {
                if (props[i].GetCustomAttributes(typeof(CsvIgnore), true).Count() != 0)
                    continue;
                if (props[i].Name.ToUpper() == "QUEUEITEMINFO")
                {
                    // The runtime type of the nested object is read here, so it must be non-null
                    // whenever this property is not ignored.
                    PropertyInfo[] iteminfoProps = item.QueueItemInfo.GetType().GetProperties();

                    for (int j = 0; j < iteminfoProps.Length; j++)
                    {
                        if (iteminfoProps[j].GetCustomAttributes(typeof(CsvIgnore), true).Count() != 0)
                            continue;
                        propsName.Add(iteminfoProps[j].Name.ToUpper());
                    }
                    continue;
                }

                if (props[i].Name.ToUpper() == "QUEUEITEMOPTIONS")
                {
                    PropertyInfo[] queueitemoptions = item.QueueItemOptions.GetType().GetProperties();

                    for (int j = 0; j < queueitemoptions.Length; j++)
                    {
                        if (queueitemoptions[j].GetCustomAttributes(typeof(CsvIgnore), true).Count() != 0)
                            continue;
                        propsName.Add(queueitemoptions[j].Name.ToUpper());
                    }
                    continue;
                }
                propsName.Add(props[i].Name.ToUpper());
            }
            // Example with properties A and QueueItemInfo holding B and C, separator ',': the
            // result is "A,B,C".
            return string.Join(ciSeparator.ToString(), propsName.ToArray());
        }
        /// <summary>
        /// Saves queue items to CSV file
        /// /// </summary>
        /// <param name="queueItems">items collection</param>
        /// <param name="fileName">File name to save the items</param>
        public static void SaveToCSV(BlockingList<QueueItem> queueItems, string fileName = "queue.csv")
        {

            // Only the exact lower-case extension ".xlsx" goes to XlsxWorker; any other name,
            // ".XLSX" included, is written as delimited text.
            if (Path.GetExtension(fileName) == ".xlsx")
            {
                XlsxWorker xlsx = new XlsxWorker(settings);
                xlsx.SaveQueueToXlsx(queueItems, fileName);
            }
            else
            {
                // The first entry is the header line; each queue item then adds one line in header
                // order.
                List<string> items = new List<string>();
                items.Add(string.Join(ciSeparator.ToString(), SetHeaders()));

                // The same header array drives the row loop, so each row has exactly as many
                // entries as the header line.
                var headers = SetHeaders();
                int headersCount = headers.Length;
                List<string> temp = new List<string>();
                foreach (QueueItem item in queueItems)
                {
                    temp = new List<string>();
                    for (int i = 0; i < headersCount; i++)

                    {
                        // Each case quotes the value with QuoteValue and then swaps every
                        // separator character inside it for replaceDelimiter, so a field never
                        // splits into two columns, even for a plain split like the one in
                        // CheckFile. Example with ',': callee Smith, John is written as "Smith;
                        // John". ImportQueue turns the substitute back only for VARIABLESSTRING.
                        switch (headers[i])
                        {
                            case "CALLEENAME":
                                temp.Add(QuoteValue(item.QueueItemInfo.CalleeName).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "ITEMPHONESSTRING":
                                temp.Add(QuoteValue(item.QueueItemInfo.ItemPhonesString).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "PREFIX":
                                temp.Add(QuoteValue(item.QueueItemInfo.Prefix).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "GROUP":
                                temp.Add(QuoteValue(item.QueueItemInfo.Group).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "PRIORITY":
                                temp.Add(QuoteValue(item.QueueItemInfo.Priority.ToString()).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "VARIABLESSTRING":
                                temp.Add(QuoteValue(item.QueueItemInfo.VariablesString).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "RINGTIME":
                                temp.Add(QuoteValue(item.QueueItemOptions.RingTime.ToString()).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "REPEATPAUSETIME":
                                temp.Add(QuoteValue(item.QueueItemOptions.RepeatPauseTime.ToString()).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "SCENARIONAME":
                                temp.Add(QuoteValue(item.QueueItemOptions.ScenarioName).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "TRIES":
                                // Tries is written without quotes, unlike the other columns.
                                temp.Add(item.QueueItemOptions.Tries.ToString().Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "MINLISTENEDPERCENT":
                                temp.Add(QuoteValue(item.QueueItemOptions.MinListenedPercent.ToString()).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "CONFIRMBUTTON":
                                temp.Add(QuoteValue(item.QueueItemOptions.ConfirmButton).Replace(ciSeparator, replaceDelimiter));
                                break;
                            case "QUEUEITEMSTARTSTR":
                                temp.Add(QuoteValue(item.QueueItemStartStr).Replace(ciSeparator, replaceDelimiter));
                                break;
                        }
                    }
                    // Each case adds exactly one entry per header, so an empty value cannot shift
                    // later columns.
                    items.Add(string.Join(ciSeparator.ToString(), temp.ToArray()));
                }

                // The file is overwritten, not appended, and written as UTF-8; all lines are built
                // in memory first, so nothing is written if building a row throws.
                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
                {
                    foreach (var item in items)
                    {
                        sw.WriteLine(item);
                    }
                }
            }
        }
        /// <summary>
        /// Wraps a value in double quotes: surrounding quotes are trimmed first so an already
        /// quoted value is not quoted twice, then inner quotes are doubled. Example: the text
        /// quote, a, quote, b, quote trims to a"b, doubles to a""b and returns "a""b". The value
        /// must not be null, since TrimStart is called on it directly.
        /// </summary>
        private static string QuoteValue(string value)
        {
            return '"' + value.TrimStart(new char[] { '\"' }).TrimEnd(new char[] { '\"' }).Replace("\"", "\"\"") + '"';


        }
        /// <summary>
        /// Проверяет CSV файл на ошибки когда Файл не соответстует заявленному формату
        /// </summary>
        /// <param name="fileName">имя файла</param>
        /// <returns>Список найденных ошибок (пустой, если ошибок нет)</returns>
        public static List<CsvErrorDescriiption> CheckFile(string fileName)
        {
            // A fresh error list per call, so errors from an earlier file are not carried over.
            errorList = new List<CsvErrorDescriiption>();
            // Fills the static fieldNames from the header line; fieldNames stays null when the
            // header has fewer than three columns.
            GetFields(fileName, ciSeparator);

            // Without a usable header a single error with RowNr 0 is returned and no data row is
            // examined.
            if (fieldNames == null)
            {
                CsvErrorDescriiption error = new CsvErrorDescriiption { RowNr = 0, MissMatchedField = "No fields" };
                errorList.Add(error);
                return errorList;
            }


            // Rows are split on the raw separator without quote handling, so a quoted field
            // holding the separator counts as two fields here.
            using (StreamReader sr = new StreamReader(fileName, Encoding.Default))
            {
                int rowCounter = 0;
                while (!sr.EndOfStream)
                {
                    string tempRow = sr.ReadLine();
                    // Blank lines are skipped before rowCounter grows, so RowNr counts non-empty
                    // lines only, with the header as row 0 and the first data row as 1.
                    if (string.IsNullOrEmpty(tempRow))
                        continue;
                    if (rowCounter != 0)
                    {
                        string[] rowFields = tempRow.Split(ciSeparator);
                        // The first two columns are treated as required, and an error names the
                        // header of the empty column. Split always yields at least one element, so
                        // index 0 exists, while index 1 needs the length check. Example: the row
                        // ",123" gives one error naming fieldNames[0].
                        if (String.IsNullOrEmpty(rowFields[0]))
                        {
                            CsvErrorDescriiption error = new CsvErrorDescriiption { RowNr = rowCounter, MissMatchedField = "Field: " + fieldNames[0] };
                            errorList.Add(error);
                        }
                        if (rowFields.Length < 2 || String.IsNullOrEmpty(rowFields[1]))
                        {
                            CsvErrorDescriiption error = new CsvErrorDescriiption { RowNr = rowCounter, MissMatchedField = "Field: " + fieldNames[1] };
                            errorList.Add(error);
                        }
                    }
                    rowCounter++;
                }
            }
            return errorList;
        }
        /// <summary>
        /// Ищет кол-во полей
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <param name="separator">разделитель(',' or ',')</param>
        private static void GetFields(string fileName, char separator)
        {
            // The encoding comes from the file's byte-order mark, with Encoding.Default as
            // fallback.
            var encod = GetEncoding(fileName);
            using (StreamReader sr = new StreamReader(fileName, encod))
            {
                string temp = sr.ReadLine();
                // Counts header columns by a plain split of the first line; quoted headers are not
                // parsed.
                fields = temp.Split(separator).Length;
                // Fewer than three columns leaves fieldNames null, which CheckFile reports as "No
                // fields"; otherwise the names are stored upper-cased, so "Callee" is kept as
                // "CALLEE".
                if (fields >= 3)
                {
                    fieldNames = new string[fields];
                    Array.Copy(temp.Split(separator), fieldNames, fields);
                    for (int i = 0; i < fieldNames.Length; i++)
                    {
                        fieldNames[i] = fieldNames[i].ToUpper();
                    }
                }
                else
                {
                    fieldNames = null;
                }
                return;
            }
        }

        /// <summary>
        /// Reads at most the first four bytes and compares them with the byte-order marks of the
        /// Unicode encodings in the order written; the first match wins. A file shorter than four
        /// bytes leaves the rest of the buffer as zero.
        /// </summary>
        public static Encoding GetEncoding(string filename)
        {
            // Read the BOM
            var bom = new byte[4];
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                file.Read(bom, 0, 4);
            }

            // Analyze the BOM
            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return Encoding.UTF7;
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return Encoding.UTF8;
            if (bom[0] == 0xff && bom[1] == 0xfe) return Encoding.Unicode; //UTF-16LE
            if (bom[0] == 0xfe && bom[1] == 0xff) return Encoding.BigEndianUnicode; //UTF-16BE
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return Encoding.UTF32;
            // No recognised mark, an empty file included, gives Encoding.Default.
            return Encoding.Default;
        }

        /// <summary>
        /// Prints the data of a Csv file to the console
        /// </summary>
        public static void ReadCsv(string fileName)
        {
            try
            {
                // The first line is read as the header and records are split on ciSeparator.
                using (CsvReader csv = new CsvReader(new StreamReader(fileName), true, ciSeparator))
                {
                    int fieldCount = csv.FieldCount;
                    string[] headers = csv.GetFieldHeaders();
                    // A single header column usually means the separator does not match the file,
                    // so nothing is printed.
                    if (headers.Length == 1)
                    {
                        TcpConsole.WriteLine("Only one header field resolved. Try another delimiter.");
                        return;
                    }
                    while (csv.ReadNextRecord())
                    {
                        for (int i = 0; i < fieldCount; i++)
                        {
                            // Each record prints as "header = value" lines followed by a blank
                            // line.
                            TcpConsole.Write(string.Format("{0} = {1}\r\n", headers[i], csv[i]));
                        }
                        TcpConsole.WriteLine("\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or a malformed record, is printed to the
                // console instead of being thrown.
                TcpConsole.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Imports queue items from the file (CSV or XLSX)
        /// </summary>
        /// <param name="fileName">queue file name</param>
        /// <param name="settings">current app settings</param>
        /// <param name="server">is the method is running in the Server or Client</param>
        /// <returns>filled with the queue items collection </returns>
        public static BlockingList<QueueItem> ImportQueue(string fileName, Settings settings = null, bool server = true)
        {
            // Xlsx files are imported by XlsxWorker, and its result and new scenario list are
            // copied into the static fields so callers read them the same way for both formats.
            // The item count line is printed only when result is empty.
            if (Path.GetExtension(fileName) == ".xlsx")
            {
                TcpConsole.WriteLine("Start import items from " + fileName);
                XlsxWorker xlsx = new XlsxWorker(settings);
                var queueItems = xlsx.ImportQueue(fileName, settings, server);
                result = xlsx.result;
                newScenarios = xlsx.newScenarios;
                if (string.IsNullOrEmpty(result))
                {
                    TcpConsole.WriteLine((queueItems?.Count ?? 0) + " items imported from " + fileName);
                }
                return queueItems;
            }
            else
            {
                // This first pass only checks the header: one column means the separator does not
                // match, and an empty list is returned. The reader is then disposed and the file
                // opened again for the real read.
                using (CsvReader csv = new CsvReader(new StreamReader(fileName), true, ciSeparator))
                {
                    if (csv.GetFieldHeaders().Length == 1)
                    {
                        return new BlockingList<QueueItem>();
                    }
                }
                using (CsvReader csv = new CsvReader(new StreamReader(fileName), true, ciSeparator))
                {

                    // Keyed by lower-cased scenario name, it holds the error text found the first
                    // time, so each scenario is checked once per import.
                    Dictionary<string, string> errors = new Dictionary<string, string>();     // Ошибки сценария, повторяющегося в нескольких записях файла записываем, чтобы не проверять их повторно 
                    // This flag, wavFile and confirmButton live outside the row loop, so they keep
                    // the last row's values until their column is read again.
                    bool isHashKeyWasSet = false;
                    string wavFile = string.Empty;
                    PhoneKey confirmButton = PhoneKey.None;               // Какая г.., например, клавиша подтверждения использована в сценарии
                    List<PhoneKey> usedKeys = new List<PhoneKey>();
                    // For the wav based scenarios. If a scenario is created already, no need to create it again.
                    List<string> wavBasedScenarios = IvrScenarios.GetScenariosList(AppDomain.CurrentDomain.BaseDirectory + @"Scenarios");
                    // Headers are matched case-sensitively by the switch below, so a column must
                    // be named in upper case to be used.
                    int fieldCount = csv.FieldCount;
                    string[] headers = csv.GetFieldHeaders();
                    BlockingList<QueueItem> items = new BlockingList<QueueItem>();
                    List<string> streamScenarios = new List<string>();
                    // Counts every record read, whether it is later kept or not, and becomes each
                    // item's OrderNumber starting at 1.
                    int lineNr = 0; // Строка ошибочной записи в csv файле
                    while (csv.ReadNextRecord())
                    {
                        lineNr++;
                        // The queue name is the file name plus the current time read for each row,
                        // giving the form "calls_DD-MM-YYYY HH_mm_ss" for "calls.csv".
                        QueueItem item = new QueueItem
                        {
                            QueueItemAction = QueueItemActions.Call,
                            QueueItemState = QueueItemStates.idle,
                            ItemID = Guid.NewGuid(),
                            OrderNumber = lineNr,
                            Queue = new Queue.Queue.QueueData()
                            {
                                QueueName = Path.GetFileNameWithoutExtension(fileName) + "_" + DateTime.Now.Day.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Year.ToString() + " " + DateTime.Now.Hour.ToString().PadLeft(2, '0') + "_" + DateTime.Now.Minute.ToString().PadLeft(2, '0') + "_" + DateTime.Now.Second.ToString().PadLeft(2, '0')
                            }

                        };
                        // Every item shares the same wavBasedScenarios list and starts with
                        // recording off; the RECORD column may override this.
                        item.QueueItemOptions = new QueueItemOptions(item) { Scenarios = wavBasedScenarios, RecordRequired = 0 };
                        item.QueueItemInfo = new QueueItemInfo(item) { ItemPhones = new List<QueueItemPhone>(), State = Call.CallResults.idle };
                        // The call starts with response code -1 and cause 0, and copies the
                        // scenario name the options hold before any column is read.
                        item.QueueItemCall = new Call.Call(item) { CallAction = Call.CallControlAction.Call, CallState = Call.CallStates.idle, CallResult = Call.CallResults.idle, IvrScenario = item.QueueItemOptions.ScenarioName, ResponseCode = -1, Q850cause = 0 };


                        // Changes on the three sub-objects are forwarded to the item's own
                        // handler; they are wired before the columns are filled, so any
                        // notifications raised by the assignments below already reach it.
                        item.QueueItemInfo.PropertyChanged += item.OnEventItemStateChanged;
                        item.QueueItemOptions.PropertyChanged += item.OnEventItemStateChanged;
                        item.QueueItemCall.PropertyChanged += item.OnEventItemStateChanged;

                        // Fill the item
                        for (int i = 0; i < fieldCount; i++)
                        {
                            // Each known column sets a value or, for an empty cell, a default;
                            // unknown headers are ignored but still echoed to the console.
                            switch (headers[i])//"CALLEENAME", "ITEMPHONESSTRING", "GROUP", "PRIORITY", "VARIABLESSTRING", "PREFIX", "RINGTIME", "REPEATPAUSETIME", "SCENARIONAME", "TRIES", "MINLISTENEDPERCENT", "CONFIRMBUTTON" 
                            {
                                case "CALLEENAME":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        item.QueueItemInfo.CalleeName = csv[i];
                                    }
                                    else
                                    {
                                        item.QueueItemInfo.CalleeName = "";
                                    }
                                    break;
                                case "ITEMPHONESSTRING":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        var temp = csv[i];
                                        // With RestoreZero on, a leading zero that a spreadsheet
                                        // dropped is put back: "123" becomes "0123", while "0123"
                                        // stays as it is.
                                        if (!temp.StartsWith("0") && settings != null && settings.RestoreZero)
                                        {
                                            item.QueueItemInfo.ItemPhonesString = "0" + temp;
                                        }
                                        else
                                        {
                                            item.QueueItemInfo.ItemPhonesString = temp;
                                        }

                                    }
                                    else
                                    {
                                        item.QueueItemInfo.ItemPhonesString = "";
                                    }
                                    break;
                                case "PREFIX":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        item.QueueItemInfo.Prefix = csv[i];
                                        item.QueueItemCall.Prefix = csv[i];
                                    }
                                    else
                                    {
                                        item.QueueItemInfo.Prefix = "";
                                        item.QueueItemCall.Prefix = "";
                                    }
                                    break;
                                case "GROUP":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        item.QueueItemInfo.Group = csv[i];
                                    }
                                    else
                                    {
                                        // Empty group cells fall back to "GROUP 1".
                                        item.QueueItemInfo.Group = "GROUP 1";
                                    }
                                    break;
                                case "PRIORITY":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        // Convert.ToInt16 throws on non-numeric or out-of-range
                                        // text; nothing here catches it, so one bad cell stops the
                                        // whole import.
                                        item.QueueItemInfo.Priority = Convert.ToInt16(csv[i]);
                                    }
                                    else
                                    {
                                        item.QueueItemInfo.Priority = 0;
                                    }
                                    break;
                                case "VARIABLESSTRING":
                                    // The substitute delimiter written by SaveToCSV is turned back
                                    // into commas, so with ',' as separator "a;b" is read as
                                    // "a,b"; the result is copied to the call too.
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        // Чтобы можно было заменить разделитель на другой, если такой нужен, нужно заменить в строке все замены режитиля на запятые
                                        item.QueueItemInfo.VariablesString = csv[i].Replace(replaceDelimiter, ',');
                                    }
                                    else
                                    {
                                        item.QueueItemInfo.VariablesString = "";
                                    }
                                    item.QueueItemCall.VariableString = item.QueueItemInfo.VariablesString;
                                    break;
                                case "RINGTIME":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        item.QueueItemOptions.RingTime = Convert.ToInt32(csv[i]);
                                    }
                                    else
                                    {
                                        // Without settings the defaults are fixed: 30 for ring
                                        // time, 60 for the pause and 3 tries.
                                        item.QueueItemOptions.RingTime = settings != null ? settings.DefaultRingTime : 30;
                                    }
                                    break;
                                case "REPEATPAUSETIME":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        item.QueueItemOptions.RepeatPauseTime = Convert.ToInt32(csv[i]);
                                    }
                                    else
                                    {
                                        item.QueueItemOptions.RepeatPauseTime = settings != null ? settings.DefaultPauseTime : 60;
                                    }
                                    break;
                                case "SCENARIONAME":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        // Lower-casing makes the name the key into the errors
                                        // cache, so "Intro" and "intro" share one check.
                                        wavFile = csv[i].ToLower();
                                        // A name without an extension is a scenario to be checked;
                                        // a name with one is treated as an audio file.
                                        if (String.IsNullOrEmpty(Path.GetExtension(wavFile)))
                                        {
                                            item.QueueItemOptions.ScenarioName = csv[i].ToLower();
                                            isHashKeyWasSet = false;
                                            // A scenario already seen reuses the stored error
                                            // text, and the item is marked incompatible only if
                                            // that text is not empty.
                                            if (errors.ContainsKey(wavFile))
                                            {
                                                item.ScenarioErrorTooltip += errors[wavFile];
                                                item.UncompatibleScenario = string.IsNullOrEmpty(item.ScenarioErrorTooltip) ? false : true;
                                            }
                                            else
                                            {
                                                // Проверим есть ли вообще такой сценарий, и есть ли в нем все необходимые контексты и у контекстов все необходимые react 
                                                var failures = Helpers.CheckScenarioIsCorrect(wavFile, settings);

                                                // Если есть хоть одна ошибка - значит файл не проходит
                                                item.UncompatibleScenario = failures.Count > 0;
                                                // For a scenario not yet seen, failures are stored
                                                // on the item and their description is appended to
                                                // its tooltip; that tooltip is then cached for later
                                                // rows with the same name.
                                                if (item.UncompatibleScenario)
                                                {
                                                    // Описание ошибок
                                                    item.Failures = failures;
                                                    item.ScenarioErrorTooltip += Helpers.GetScenarioFailureDescription(failures);
                                                }

                                                if (!errors.ContainsKey(wavFile))
                                                {
                                                    errors.Add(wavFile, item.ScenarioErrorTooltip);
                                                }
                                            }
                                        }
                                        else                    // Item has wav file
                                        {
                                            // When settings ask for scenarios to be created, the
                                            // audio name is kept in wavFile and the scenario is
                                            // built after all columns are read; otherwise the file
                                            // name is used directly as the scenario name.
                                            if (settings != null && settings.IsScenarioHasToBeCreated)
                                            {
                                                isHashKeyWasSet = true;
                                            }
                                            else
                                            {
                                                item.QueueItemOptions.ScenarioName = csv[i].ToLower();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // An empty cell selects the "default" scenario and clears
                                        // any build flag left by an earlier row.
                                        item.QueueItemOptions.ScenarioName = "default";
                                        isHashKeyWasSet = false;
                                    }
                                    break;
                                case "TRIES":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        // OriginalTries keeps the starting count beside Tries.
                                        item.QueueItemOptions.Tries = Convert.ToInt32(csv[i]);
                                        item.QueueItemOptions.OriginalTries = Convert.ToInt32(csv[i]);
                                    }
                                    else
                                    {
                                        item.QueueItemOptions.Tries = settings != null ? settings.DefaultTries : 3;
                                        item.QueueItemOptions.OriginalTries = settings != null ? settings.DefaultTries : 3;
                                    }
                                    break;
                                case "MINLISTENEDPERCENT":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        // The text is parsed as an integer before conversion, so
                                        // "75" works but "75.5" throws; empty cells default to 80.
                                        item.QueueItemOptions.MinListenedPercent = Convert.ToDouble(Convert.ToInt32(csv[i]));
                                        item.QueueItemCall.MinimumPercent = Convert.ToDouble(Convert.ToInt32(csv[i]));
                                    }
                                    else
                                    {
                                        item.QueueItemOptions.MinListenedPercent = 80;
                                        item.QueueItemCall.MinimumPercent = 80;
                                    }
                                    break;
                                case "CONFIRMBUTTON":
                                    // Вообще-то это значение заполняется автоматизированно после того как уже прошла проверка сценария и была проверка этого контекста confirm и особых react. Но может быть указано в файле в любом виде, поэтому приводим в  порядок: переводим в верхний регистр и заменяем возможные ошибки зааписи на правильные.
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        // The input is upper-cased, and "*" and "#" are rewritten
                                        // as "Star" and "Hash" to match the PhoneKey names.
                                        item.QueueItemOptions.ConfirmButton = csv[i].ToUpper().Replace("*", "Star").Replace("#", "Hash");//PhoneKey.Star, Hash
                                                                                                                                         // Проверка, согласуется ли заданная клавиша с существующими в приложении
                                        PhoneKey result; // Для преобразования в enum используем вспомогательную переменную-внутр. выход
                                        if (Enum.TryParse<PhoneKey>(item.QueueItemOptions.ConfirmButton, out result))
                                            confirmButton = result;
                                        else
                                        {
                                            // Text that is not a PhoneKey name is cleared rather
                                            // than kept, and the button reverts to PhoneKey.None.
                                            item.QueueItemOptions.ConfirmButton = string.Empty; // Если не согласуется - значит клавиш подтверждения такой нет, ибо она нарушает существующий в приложении enum. Поэтому, присваиваем пустое значение.
                                            confirmButton = PhoneKey.None;  // Писвивается значение None в proto_api, если клавиша подтверждения не задана
                                        }
                                    }
                                    else // Если клавиша подтверждения не задана
                                    {
                                        item.QueueItemOptions.ConfirmButton = string.Empty;
                                        confirmButton = PhoneKey.None;  // Писвивается значение None в proto_api, если клавиша подтверждения не задана
                                    }
                                    break;
                                case "QUEUEITEMSTARTSTR":
                                    // Empty start cells are filled with the current time as text.
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        item.QueueItemStartStr = csv[i];
                                    }
                                    else
                                    {
                                        item.QueueItemStartStr = DateTime.Now.ToString();
                                    }
                                    break;
                                // Any non-zero integer turns recording on, so "2" acts like "1";
                                // text that is not an integer leaves the earlier values untouched.
                                case "RECORD":
                                    if (!String.IsNullOrEmpty(csv[i]))
                                    {
                                        int r = 0;
                                        if (int.TryParse(csv[i], out r))
                                        {
                                            item.QueueItemOptions.RecordRequired = r == 0 ? 0 : 1;
                                            item.QueueItemCall.RecordRequired = ((r == 0) ? 0 : 1) != 0;
                                        }
                                    }
                                    else
                                    {
                                        item.QueueItemOptions.RecordRequired = 0;
                                        item.QueueItemCall.RecordRequired = false;
                                    }
                                    break;

                            }

                            // Every column of every row is echoed to the console, whether known or
                            // not.
                            Console.Write(String.Format("{0} = {1};", headers[i], csv[i]));
                        }

                        Console.WriteLine();


                        // Сценарий устанавливается только тогда, когда это нужно, и дополняется элементами, если это нужно
                        if (isHashKeyWasSet && (bool)settings.IsScenarioHasToBeCreated)
                        {
                            // Reached only when this row set the build flag, which requires
                            // settings to be non-null, so the cast above has settings present. The
                            // builder receives confirmButton, usedKeys and streamScenarios, which
                            // persist across rows.
                            var s = new ItemWaveBasedScenarioSetter();
                            s.SetScenario(item, confirmButton, usedKeys, wavFile, streamScenarios, server);
                        }
                        else
                        {
                            // Otherwise the item's variables are checked; any text left after
                            // removing line breaks counts as an error.
                            VarAssemlyChecker var = new VarAssemlyChecker(item);
                            if (var.wavCombineResult != null && !String.IsNullOrEmpty(var.wavCombineResult.Replace("\r\n", "")))
                            {
                                item.ScenarioErrorTooltip += "Variable Assembly Error: " + var.wavCombineResult + "; ";
                                item.UncompatibleScenario = true;
                                // Adds 501 to whatever error code the item already has; the error
                                // is then logged and printed.
                                item.ErrorCode += 501;
                                //  Здесь и далее выводится инфо о сценарии, который не прошел проверку
                                logger.Error("Item " + item.QueueItemInfo.CalleeName + ": " + item.QueueItemInfo.ItemPhonesString + " " + item.ScenarioErrorTooltip);
                                Console.WriteLine("Item " + item.QueueItemInfo.CalleeName + ": " + item.QueueItemInfo.ItemPhonesString + " " + item.ScenarioErrorTooltip);
                            }
                        }


                        // Сохраняем каждый элемент только тогда, когда задан callee И заданы записи с телефонными номерами
                        if (!string.IsNullOrEmpty(item.QueueItemInfo.CalleeName) && !String.IsNullOrEmpty(item.QueueItemInfo.ItemPhonesString))
                        {
                            // Rows without both a callee and a phone string are dropped; kept
                            // items are announced with their 1-based position in the list, their
                            // tooltip and their ID.
                            items.Add(item);
                            // Печатаем данные об элементе очереди
                            TcpConsole.Write(string.Format("Nr.: {0} Item created from XLSX: Callee: {1} Phones: {2} Scenario: {3}\r\n", lineNr, item.QueueItemInfo.CalleeName, item.QueueItemInfo.ItemPhonesString, item.QueueItemOptions.ScenarioName));
                            // Сообщение в окно о том, что был создан новый объект
                            XlsxWorker.On_EventItemAdded(new string[] { (items.IndexOf(item) + 1).ToString(), item.ScenarioErrorTooltip, item.ItemID.ToString() });
                        }
                        else
                        {
                            // Rejected items are disposed, since they never enter the list.
                            item.Dispose();
                        }
                    }
                    TcpConsole.WriteLine("Based on wav files scenaroios  created: " + streamScenarios.Count);
                    // newScenarios is replaced with the scenarios built in this import; result is
                    // not touched on this path.
                    newScenarios = streamScenarios;
                    return items;
                }
            }
        }
        /// <summary>
        /// Get the audio files used in the created scenarious
        /// </summary>
        /// <param name="fileName">input file</param>
        /// <param name="settings">current app settings</param>
        /// <param name="server">is the method is running in the Server or Client</param>
        /// <returns>audio files list </returns>
        public static List<string> GetSoundsFromWavBasedScenarious(string fileName, Settings settings = null, bool server = true)
        {
            // Same extension rule as ImportQueue: ".xlsx" goes to XlsxWorker, everything else is
            // read as delimited text.
            if (Path.GetExtension(fileName) == ".xlsx")
            {
                XlsxWorker xlsx = new XlsxWorker(settings);
                return xlsx.SoundsOfWavBasedScenarios(fileName);
            }
            else
            {
                return SoundsOfWavBasedScenarios(fileName);
            }

        }

        /// <summary>
        /// Collects each distinct SCENARIONAME value whose extension, without its dot, is listed in
        /// AudioExts.Exts; "hello.wav" is tested as "wav". Names are kept as written, not
        /// lower-cased, so "A.wav" and "a.wav" are both listed.
        /// </summary>
        private static List<string> SoundsOfWavBasedScenarios(string fileName)
        {
            List<string> res = new List<string>();
            using (CsvReader csv = new CsvReader(new StreamReader(fileName), true, ciSeparator))
            {
                int fieldCount = csv.FieldCount;
                string[] headers = csv.GetFieldHeaders();
                string scenario = string.Empty;
                while (csv.ReadNextRecord())
                {
                    for (int i = 0; i < fieldCount; i++)
                    {
                        if (headers[i] == "SCENARIONAME")
                        {
                            scenario = csv[i];// Имя сценария
                            string ext = System.IO.Path.GetExtension(scenario);
                            // Если это аудиофайл (проверяем расширение), добавляем его в список
                            if (!string.IsNullOrEmpty(ext) && AudioExts.Exts.Contains(ext.Remove(0, 1)))//audioTypes
                            {
                                if (!res.Contains(scenario))
                                {
                                    res.Add(scenario);
                                }
                            }
                            // Only the first SCENARIONAME column of a row is looked at.
                            break;
                        }
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Set by ImportQueue on both paths; holds the scenarios created during the last import.
        /// </summary>
        public static List<String> newScenarios;  // New created scenarios
        /// <summary>
        /// Status or error text from the last xlsx import; it is reset only by the constructor.
        /// </summary>
        public static string result=string.Empty;
    }
}

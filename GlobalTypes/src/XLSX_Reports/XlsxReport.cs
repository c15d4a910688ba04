/*
 * Collects the results of a queue run into four in-memory tables and writes them as one Excel
 * workbook. Callers add a row for each queue item with SetValues and refresh that row by item ID
 * with UpdateValues as calls progress. AddCall appends one row for each dialing attempt, and queue
 * start/finish events and user actions go into their own tables. WriteReport then copies all four
 * tables into worksheets on a separate foreground thread, saves the file under a dated folder and
 * raises EventReportRecordCompleted. The tables belong to the instance and are disposed by Close,
 * Dispose or the finalizer.
 */
using ClosedXML.Excel;
using GlobalTypes.Helpers;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue;
using LaNet.TCP.TcpConsole;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;

namespace GlobalTypes.XLSX_Reports
{
    /// <summary>
    /// Raised with no arguments on the report-writing thread once the workbook has been saved; at
    /// that point reportFullPath holds the saved file's location.
    /// </summary>
    public delegate void ReportRecordCompletedHandler();
    public class XlsxReport : IDisposable
    {
        public string reportPath;
        public DataTable QueueItemsTable { get; set; }
        public DataTable QueueDataTable { get; set; }
        public DataTable QueueUserActionsTable { get; set; }
        public DataTable QueueCalls { get; set; }
        /// <summary>
        /// Assigned on the writer thread just before saving, so it only points at a written file
        /// after EventReportRecordCompleted has fired.
        /// </summary>
        public string reportFullPath { get; set; }

        /// <summary>
        /// Taken by UpdateValues around its search for and update of an item row.
        /// </summary>
        private Object locker = new object();
        /// <summary>
        /// Taken by AddCall around adding a row to the calls table.
        /// </summary>
        private Object callslocker = new object();

        public XlsxReport(string reportPath = "Reports")
        {
            // Only the default value is anchored to the application base directory; any other
            // value is used as given, so a relative path resolves against the process's current
            // directory.
            if (reportPath == "Reports") this.reportPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reportPath);
            else this.reportPath = reportPath;

            // These table names become the worksheet names when WriteReport adds the tables to the
            // workbook.
            QueueItemsTable = new DataTable("Items");
            QueueDataTable = new DataTable("Queue");
            QueueUserActionsTable = new DataTable("User actions");
            QueueCalls = new DataTable("Cals");
            SetColumns();
        }

        private void SetColumns()
        {
            // Columns are created by name only, so each is a string column and every value
            // assigned later is stored as text. The order here is the column order in the sheets,
            // and ItemId must stay first because WriteReport hides column 1 of the items sheet.
            QueueItemsTable.Columns.AddRange(new DataColumn[]
            {
               new DataColumn("ItemId"),
               new DataColumn("Callee"),
               new DataColumn("Enqueue Time"),
               new DataColumn("Start Time"),
               new DataColumn("Group"),
               new DataColumn("Priority"),
               new DataColumn("Phones"),
               new DataColumn("Answered Phone"),
               new DataColumn("Answer Time"),
               new DataColumn("Attempts"),
               new DataColumn("Result"),
               new DataColumn("Listened Time, ms"),
               new DataColumn("Call state by attempts"),
               new DataColumn("Error Code"),
               new DataColumn("Confirmed"),
               new DataColumn("Entered Buttons"),
               new DataColumn("Collected Keys"),
               new DataColumn("Transferred"),
               new DataColumn("Transfer Destination"),
               new DataColumn("Record File")
            });

            QueueDataTable.Columns.AddRange(new DataColumn[]
            {
               new DataColumn("Timestamp"),
               new DataColumn("Queue"),
               new DataColumn("Action"),
               new DataColumn("Total items"),
               new DataColumn("Successful"),
               new DataColumn("Unsuccessful"),
               new DataColumn("Total time"),
               new DataColumn("Nr of used accounts")
            });

            QueueUserActionsTable.Columns.AddRange(new DataColumn[]
            {
               new DataColumn("Timestamp"),
               new DataColumn("User"),
               new DataColumn("User IP"),
               new DataColumn("Action"),
               new DataColumn("Affected items")
            });

            QueueCalls.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("Call Start Time"),
                new DataColumn("Callee"),
                new DataColumn("Phone"),
                new DataColumn("SIP Account"),
                new DataColumn("Attempt Nr"),
                new DataColumn("Call result"),
                new DataColumn("Answer time"),
                new DataColumn("Listened Time, ms"),
                new DataColumn("Confirmed"),
                new DataColumn("Transferred"),
                new DataColumn("Transfer Destination"),
                new DataColumn("Record File")
            });
        }

        /// <summary>
        /// Adds the initial row for a queue item. ItemId is the key UpdateValues searches for, so
        /// this must run before any update of the same item. If it throws, the error is written to
        /// the console and no row is added.
        /// </summary>
        public void SetValues(QueueItem item)
        {
            try
            {
                var row = QueueItemsTable.NewRow();
                row["Callee"] = item.QueueItemInfo.CalleeName;
                row["ItemId"] = item.ItemID;
                row["Group"] = item.QueueItemInfo.Group;
                row["Priority"] = item.QueueItemInfo.Priority;
                row["Phones"] = item.QueueItemInfo.ItemPhonesString;
                // Left empty here; UpdateValues fills it once the item has an answer time.
                row["Answered Phone"] = string.Empty;
                row["Answer Time"] = item.QueueItemCall.CallAnswerTime;
                row["Attempts"] = item.QueueItemInfo.SummaryAttempts;
                // The scenario flag takes precedence over the state name.
                row["Result"] = item.UncompatibleScenario ? "INCORRECT SCENARIO!" : item.QueueItemState.PlainName();
                row["Enqueue Time"] = item.EnqueueueTime;
                row["Start Time"] = item.QueueItemStart;
                // The error code is wrapped in brackets; UpdateValues rewrites this cell with the
                // per-attempt codes appended after the bracket.
                row["Error Code"] = $"[{item.ErrorCode.ToString()}]";

                QueueItemsTable.Rows.Add(row);
                // AcceptChanges only marks the new row as unchanged; the row stays in the table
                // and is exported.
                QueueItemsTable.AcceptChanges();
            }
            catch (Exception ex) { Console.WriteLine($"Items datatable update error!\n{ex.Message}"); }
        }

        public void SetValues(UserAction userAction)
        {
            try
            {
                var row = QueueUserActionsTable.NewRow();
                row["User"] = userAction.User;
                row["User IP"] = userAction.UserIp;
                row["Action"] = userAction.Action;
                row["Affected items"] = userAction.AffectedItems;
                // The timestamp is the moment the action is recorded here, not a time carried by
                // the action.
                row["Timestamp"] = DateTime.Now;

                QueueUserActionsTable.Rows.Add(row);
                QueueUserActionsTable.AcceptChanges();
            }
            catch (Exception ex) { Console.WriteLine($"User Actions datatable update error!\n{ex.Message}"); }
        }

        public void m_SetValues(Queue.Queue.QueueData queueData)
        {
            // An idle queue adds no row, and any exception below is swallowed without a message.
            if (queueData.State == Queue.Queue.QueueStates.idle) return;
            try
            {
                var row = QueueItemsTable.NewRow();
                // States other than the default value, started and finished always put the user
                // action text into Callee. For the default value or started, the text is used only
                // when it is non-empty.
                if (queueData.State != 0 &&
                    queueData.State != Queue.Queue.QueueStates.started &&
                    queueData.State != Queue.Queue.QueueStates.finished)
                {
                    row["Callee"] = queueData.UserActionString;
                    row["QueueEnd"] = DateTime.Now;
                }
                else
                    if (!string.IsNullOrEmpty(queueData.UserActionString) && queueData.State != Queue.Queue.QueueStates.finished)
                        {
                        row["Callee"] = queueData.UserActionString;
                        row["QueueEnd"] = DateTime.Now;
                        }
                row["Queue"] = queueData.QueueName;
                if (queueData.State == Queue.Queue.QueueStates.started) row["QueueStart"] = queueData.StartTime;
                if (queueData.State == Queue.Queue.QueueStates.finished)
                {
                    row["QueueStart"] = null;
                    row["QueueEnd"] = queueData.EndTime;
                }
                row["QueueItems"] = queueData.ItemsQty;
                row["Answered Phone"] = "";
                row["Answer Time"] = null ;
                row["State"] = queueData.State.PlainName();
                row["Record File"] = "";
                row["Start Time"] = null;
                row["Entered Buttons"] = "";

                QueueItemsTable.Rows.Add(row);
                QueueItemsTable.AcceptChanges();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Logs a queue-level event into the Queue table, one row per call.
        /// </summary>
        public void SetValues(Queue.Queue.QueueData queueData)
        {
            // An idle queue adds nothing.
            if (queueData.State == Queue.Queue.QueueStates.idle) return;
            try
            {
                var row = QueueDataTable.NewRow();

                // Only the started and finished states fill cells. The started row carries the
                // queue name, and the finished row carries the totals.
                if (queueData.State == Queue.Queue.QueueStates.started)
                {
                    row["Timestamp"] = queueData.StartTime;
                    row["Queue"] = queueData.QueueName;
                    row["Action"] = queueData.State.PlainName();
                }

                if (queueData.State == Queue.Queue.QueueStates.finished)
                {
                    // Days and fractions of a second are dropped from Total time. For example,
                    // 90061.5 seconds (1 d 1 h 1 m 1.5 s) is written as 01:01:01.
                    var spent = TimeSpan.FromSeconds((queueData.EndTime - queueData.StartTime).TotalSeconds);
                        row["Timestamp"] = queueData.EndTime;
                        row["Action"] = queueData.State.PlainName();
                        // Column lookup by name falls back to a case-insensitive match, so "Total
                        // Items" reaches the "Total items" column.
                        row["Total Items"] = queueData.ItemsQty;
                        row["Successful"] = queueData.Successful;
                        row["Unsuccessful"] = queueData.Unsuccessful;
                        row["Total time"] = new TimeSpan(spent.Hours, spent.Minutes, spent.Seconds);
                        row["Nr of used accounts"] = queueData.NrOfUsedCallManagers;
                }

                QueueDataTable.Rows.Add(row);
                QueueDataTable.AcceptChanges();
            }
            catch (Exception ex) { Console.WriteLine($"Queue datatable update error!\n{ex.Message}"); }
        }

        /// <summary>
        /// Refreshes the existing row for an item after a call outcome. The row is found by
        /// comparing ItemId text in a linear scan that takes the first match. If no row matches, a
        /// message is logged and nothing changes.
        /// </summary>
        public void UpdateValues(QueueItem item)
        {
            try
            {
                lock (locker)
                {
                    var row = QueueItemsTable.AsEnumerable()
                        .Where(r => r["ItemId"].ToString() == item.ItemID.ToString()).FirstOrDefault();
                    if (row == null)
                    {
                        Console.WriteLine($"Item {item.QueueItemInfo.CalleeName} not found in report datatable!\nItem ID: {item.ItemID.ToString()}");
                        return;
                    }
                    // The answered phone is shown only when an answer time exists; otherwise the
                    // cell is reset to empty.
                    row["Answered Phone"] = item.QueueItemCall.CallAnswerTime == null ? string.Empty : item.CurrentPhone;
                    row["Answer Time"] = item.QueueItemCall.CallAnswerTime;
                    row["Priority"] = item.QueueItemInfo.Priority;
                    row["Group"] = item.QueueItemInfo.Group;
                    row["Attempts"] = item.QueueItemInfo.SummaryAttempts;
                    // A deleted item shows the enum name of removed, which takes precedence over
                    // the incorrect-scenario text and the state's plain name.
                    row["Result"] = item.IsDeleted ? QueueItemStates.removed.ToString() : (item.QueueItemState == QueueItemStates.incorrectScenario ? "INCORRECT SCENARIO!" : item.QueueItemState.PlainName());
                    row["Listened Time, ms"] = Helpers.Helpers.GetListenedTime(item.QueueItemCall);
                    row["Call state by attempts"] = Helpers.Helpers.GetCallStatesByAttempt(item);
                    // The per-attempt error codes follow the bracketed current code in one cell.
                    row["Error Code"] = $"[{item.ErrorCode.ToString()}]{item.AttemptsErrorCodes}";
                    row["Confirmed"] = item.QueueItemCall.IsConfirmed ? "Yes" : "";
                    row["Start Time"] = item.QueueItemStart;
                    row["Entered Buttons"] = item.SummaryEnteredButtons;
                    row["Collected Keys"] = item.NodeCollectedKeys;
                    row["Transferred"] = item.QueueItemCall.IsTransfered ? "Yes" : "";
                    row["Transfer Destination"] = item.QueueItemCall.TransferDestination;
                    row["Record File"] = !string.IsNullOrEmpty(item.QueueItemCall.RecordFileName) ? item.QueueItemCall.RecordFileName : "";
                }
            }
            catch (Exception ex) { Console.WriteLine($"Items datatable update error!\n{ex.Message}"); }
        }

        /// <summary>
        /// Appends one row per dialing attempt to the calls table under callslocker. Errors go to
        /// TcpConsole rather than the plain console.
        /// </summary>
        public void AddCall(QueueItem item)
        {
            try
            {
                lock (callslocker)
                {
                    var row = QueueCalls.NewRow();
                    row["Call Start Time"] = item.QueueItemCall.CallStartTime;
                    row["Callee"] = item.QueueItemInfo.CalleeName;
                    row["Phone"] = item.CurrentPhone;
                    row["SIP Account"] = item.QueueItemCall.PureAccountName;
                    // The attempt number is SummaryAttempts + 1 while BusyAttempts is below 3, and
                    // SummaryAttempts itself otherwise. With SummaryAttempts 2, BusyAttempts 1
                    // gives 3, while BusyAttempts 3 gives 2.
                    row["Attempt Nr"] = item.BusyAttempts < 3 ? item.QueueItemInfo.SummaryAttempts + 1 : item.QueueItemInfo.SummaryAttempts;
                    // The result is looked up for attempt index SummaryAttempts - 1. "Call Result"
                    // reaches the "Call result" column through the case-insensitive lookup.
                    row["Call Result"] = Helpers.Helpers.GetCallStateByAttemptNr(item, item.QueueItemInfo.SummaryAttempts - 1);
                    row["Answer time"] = item.QueueItemCall.CallAnswerTime;
                    row["Listened Time, ms"] = Helpers.Helpers.GetListenedTime(item.QueueItemCall);
                    row["Confirmed"] = item.QueueItemCall.IsConfirmed ? "Yes" : "";
                    row["Transferred"] = item.QueueItemCall.IsTransfered ? "Yes" : "";
                    row["Transfer Destination"] = item.QueueItemCall.TransferDestination;
                    // A record file name is shown only for an answered call; otherwise the cell is
                    // empty.
                    row["Record File"] = item.QueueItemCall.CallAnswerTime != null ? (!string.IsNullOrEmpty(item.QueueItemCall.RecordFileName) ? item.QueueItemCall.RecordFileName : "") : "";

                    QueueCalls.Rows.Add(row);
                    QueueCalls.AcceptChanges();
                }
            }
            catch (Exception ex) { TcpConsole.WriteLine($"Add Call to datatable error!\n{ex.Message}"); }
        }

        public event ReportRecordCompletedHandler EventReportRecordCompleted;

        /// <summary>
        /// Returns at once, while the workbook is built and saved on a new thread. Because that
        /// thread is not a background thread, the process keeps running until the save finishes or
        /// fails.
        /// </summary>
        public void WriteReport(string reportFileName)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                using (XLWorkbook wb = new XLWorkbook())
                {
                    DateTime startTime = DateTime.Now;

                    // Sheets are added in this order, so the workbook lists Queue, User actions,
                    // Items and Cals.
                    var wsData = wb.Worksheets.Add(QueueDataTable);
                    var wsUserActions = wb.Worksheets.Add(QueueUserActionsTable);
                    var wsItems = wb.Worksheets.Add(QueueItemsTable);
                    var wsCalls = wb.Worksheets.Add(QueueCalls);

                    wsItems.Columns(1, 1).Hide(); //hide ItemId column
                    
                    // The root folder is created if missing, before the helper builds the dated
                    // subfolder beneath it.
                    if (!Directory.Exists(reportPath))
                        Directory.CreateDirectory(reportPath);
                    // The dated folder comes from the helper.
                    reportFullPath = Path.Combine(Helpers.Helpers.SetDatedDirectiories(reportPath), $"{reportFileName}.xlsx");
                    // An exception from SaveAs is logged on this thread, and the completion
                    // event is then not raised.
                    wb.SaveAs(reportFullPath);
                    // The logged duration covers both building the workbook and saving it.
                    TcpConsole.WriteLine($"File recorded in {((DateTime.Now - startTime).TotalMilliseconds).ToString()} ms.");

                    // Subscribers run on the writer thread, not on the thread that called
                    // WriteReport.
                    EventReportRecordCompleted?.Invoke();
                }
                }
                catch (Exception ex) { TcpConsole.WriteLine($"Report write error!\n{ex.Message}"); }
            }) { IsBackground = false };
            thread.Start();

        }

        /// <summary>
        /// Disposes the four tables; the null checks let a repeated call pass through without
        /// error.
        /// </summary>
        public void Close()
        {
            QueueItemsTable?.Dispose();
            QueueDataTable?.Dispose();
            QueueUserActionsTable?.Dispose();
            QueueCalls?.Dispose();
        }

        public void Dispose() { Close(); }
        /// <summary>
        /// The finalizer also disposes the tables if Dispose was never called.
        /// </summary>
        ~XlsxReport() { Dispose(); }
    }
}

/*
 * Checks that a campaign report gathers queue, item and user-action rows in memory and writes them
 * as an Excel workbook that ClosedXML can read back. The test runs inside a WorkDir, so the CSV,
 * the Reports folder and the workbook all live in a temporary current directory. Values are fed in
 * through SetValues and UpdateValues, WriteReport is called last, and an event signals that
 * writing has finished.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ClosedXML.Excel;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Queue;
using GlobalTypes.Queue.Item;
using GlobalTypes.Queue.Queue;
using GlobalTypes.XLSX_Reports;
using Xunit;

namespace GlobalTypes.Tests
{
    public class ReportTests
    {
        [Fact]
        public void CampaignReportIsWrittenAsWorkbook()
        {
            using (var dir = new WorkDir())
            {
                // Both rows name the scenario "nosuch", which has no file in the fresh directory,
                // so the imported items are expected to be marked incompatible; Ann keeps that
                // mark and shows "INCORRECT SCENARIO!" in the Items sheet.
                File.WriteAllText("q.csv", "CALLEENAME,ITEMPHONESSTRING,SCENARIONAME\r\nAnn,0601,nosuch\r\nBob,0602,nosuch\r\n", Encoding.UTF8);
                var items = CsvWorker.ImportQueue("q.csv", new Settings());

                var report = new XlsxReport(dir.File("Reports"));
                var queue = new QueueData { QueueName = "camp", StartTime = DateTime.Now.AddMinutes(-3), State = QueueStates.started, ItemsQty = 2 };
                report.SetValues(queue);
                foreach (QueueItem item in items) report.SetValues(item);
                report.SetValues(new UserAction { Timestamp = DateTime.Now, User = "admin", UserIp = "127.0.0.1", Action = "START", AffectedItems = "2" });
                // Bob (items[1]) is corrected after he was added and passed to UpdateValues, so
                // his row 3 is expected to show his new state rather than the scenario error.
                items[1].UncompatibleScenario = false;
                items[1].QueueItemState = QueueItemStates.successful;
                report.UpdateValues(items[1]);
                // The queue is passed a second time with its finished state; the test expects that
                // second pass on row 3 of the Queue sheet, with the state in column 3 and the
                // Successful count in column 5.
                queue.State = QueueStates.finished;
                queue.EndTime = DateTime.Now;
                queue.Successful = 1;
                report.SetValues(queue);

                var written = new ManualResetEventSlim();
                // The handler is attached before WriteReport so that a completion raised at once
                // is not missed; Wait then blocks for up to 60 seconds.
                report.EventReportRecordCompleted += () => written.Set();
                report.WriteReport("camp");
                Assert.True(written.Wait(TimeSpan.FromSeconds(60)));

                Assert.StartsWith(dir.File("Reports"), report.reportFullPath);
                using (var wb = new XLWorkbook(report.reportFullPath))
                {
                    // The names are compared as an ordered sequence, so the sheet order is part of
                    // what is checked.
                    Assert.Equal(new[] { "Queue", "User actions", "Items", "Cals" }, wb.Worksheets.Select(w => w.Name));
                    var queueSheet = wb.Worksheet("Queue");
                    Assert.Equal("camp", queueSheet.Cell(2, 2).GetString());
                    Assert.Equal("finished", queueSheet.Cell(3, 3).GetString(), StringComparer.OrdinalIgnoreCase);
                    Assert.Equal("1", queueSheet.Cell(3, 5).GetString());
                    var itemSheet = wb.Worksheet("Items");
                    Assert.Equal("Ann", itemSheet.Cell(2, 2).GetString());
                    Assert.Equal("INCORRECT SCENARIO!", itemSheet.Cell(2, 11).GetString());
                    // Enum.Parse is case-sensitive here, so the cell must hold the exact name of
                    // the enum member.
                    Assert.Equal(QueueItemStates.successful, (QueueItemStates)Enum.Parse(typeof(QueueItemStates), itemSheet.Cell(3, 11).GetString()));
                    Assert.Equal("admin", wb.Worksheet("User actions").Cell(2, 2).GetString());
                }
            }
        }
    }
}

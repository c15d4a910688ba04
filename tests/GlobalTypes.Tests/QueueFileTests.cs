/*
 * Checks queue files: CSV and XLSX files are imported into queue items, checked against the
 * scenarios on disk and written back. A separate CSV check lists rows that lack a callee or a
 * phone. Each import test first creates the greet sound and default scenario through Greeting, so
 * items naming greet are compatible and any other scenario name makes an item incompatible. Round
 * trips import, save and import again to show which fields survive.
 */
using System.IO;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Item;
using LaNet.ExtendedTypes;
using Xunit;

namespace GlobalTypes.Tests
{
    public class QueueFileTests
    {
        /// <summary>
        /// The thirteen columns of a queue file, in the order the row data in these tests follows.
        /// </summary>
        private const string Header = "CALLEENAME,ITEMPHONESSTRING,GROUP,PRIORITY,VARIABLESSTRING,PREFIX,RINGTIME,REPEATPAUSETIME,SCENARIONAME,TRIES,MINLISTENEDPERCENT,CONFIRMBUTTON,QUEUEITEMSTARTSTR";

        private static void Greeting(WorkDir dir)
        {
            dir.Wav(Path.Combine("Sounds", "greet.wav"));
            new IvrConfiguration().SetNewDefault("greet", PhoneKey.Star);
        }

        [Fact]
        public void CsvQueueIsImportedCheckedAndWrittenBack()
        {
            using (var dir = new WorkDir())
            {
                Greeting(dir);
                File.WriteAllText("q.csv", Header + "\r\n" +
                    "Ann,0601;0602,G1,2,%1N12,9,20,40,greet,4,70,*,\r\n" +
                    "Bob,,G1,1,,,20,40,greet,3,70,,\r\n" +
                    "\"Cid, Jr\",0603;,,,,,,,nosuch,,,,\r\n", Encoding.UTF8);

                var settings = new Settings();
                // The instance is discarded; what counts is what its constructor leaves for the
                // static ImportQueue.
                new CsvWorker(settings);
                BlockingList<QueueItem> items = CsvWorker.ImportQueue("q.csv", settings);

                Assert.Equal(2, items.Count);                      // Bob has no phone: left out
                // Bob is dropped, so index 1 is Cid, the third data row of the file.
                QueueItem ann = items[0], cid = items[1];
                Assert.Equal("Ann", ann.QueueItemInfo.CalleeName);
                Assert.Equal(new[] { "0601", "0602" }, ann.QueueItemInfo.ItemPhones.Select(p => p.Phone));
                Assert.True(ann.QueueItemInfo.ItemPhones[0].IsCurrent);
                Assert.Equal(4, ann.QueueItemOptions.Tries);
                // The "*" in CONFIRMBUTTON is read as the star key, and the name is compared
                // upper-cased.
                Assert.Equal("STAR", ann.QueueItemOptions.ConfirmButton.ToUpper());
                Assert.False(ann.UncompatibleScenario, ann.ScenarioErrorTooltip);
                Assert.Equal("Cid, Jr", cid.QueueItemInfo.CalleeName);
                Assert.Equal(new[] { "0603" }, cid.QueueItemInfo.ItemPhones.Select(p => p.Phone));   // no empty phone after the last ";"
                Assert.True(cid.UncompatibleScenario);             // its scenario does not exist
                Assert.Equal(3, cid.QueueItemOptions.Tries);       // default tries from the settings

                CsvWorker.SaveToCSV(items, "out.csv");
                BlockingList<QueueItem> again = CsvWorker.ImportQueue("out.csv", settings);
                Assert.Equal(new[] { "Ann", "Cid; Jr" }, again.Select(i => i.QueueItemInfo.CalleeName));   // the delimiter inside a value is written as ";"
                Assert.Equal("0601;0602", again[0].QueueItemInfo.ItemPhonesString);
                Assert.Equal("%1N12", again[0].QueueItemInfo.VariablesString);
            }
        }

        [Fact]
        public void XlsxQueueIsImportedAndWrittenBack()
        {
            using (var dir = new WorkDir())
            {
                Greeting(dir);
                using (var wb = new XLWorkbook())
                {
                    var ws = wb.Worksheets.Add("Queue");
                    string[] cols = Header.Split(',');
                    for (int c = 0; c < cols.Length; c++) ws.Cell(1, c + 1).Value = cols[c];
                    // Every cell, numbers included, is set as text, so the import has to parse
                    // RINGTIME, TRIES and the other numbers from strings.
                    string[][] rows =
                    {
                        new[] { "Ann", "0601", "G1", "1", "", "", "20", "40", "greet", "2", "70", "", "" },
                        new[] { "Bob", "", "G1", "1", "", "", "20", "40", "greet", "2", "70", "", "" },
                        new[] { "Dan", "0604;0605", "G2", "1", "", "", "25", "40", "greet", "3", "70", "", "" },
                    };
                    for (int r = 0; r < rows.Length; r++)
                        for (int c = 0; c < rows[r].Length; c++)
                            ws.Cell(r + 2, c + 1).SetValue(rows[r][c]);
                    wb.SaveAs(dir.File("q.xlsx"));
                }

                var settings = new Settings();
                // CsvWorker.ImportQueue also takes the .xlsx path. On success CsvWorker.result
                // stays empty, and it is passed as the assert message so that a failure shows it.
                BlockingList<QueueItem> items = CsvWorker.ImportQueue(dir.File("q.xlsx"), settings);
                Assert.True(string.IsNullOrEmpty(CsvWorker.result), CsvWorker.result);
                Assert.Equal(new[] { "Ann", "Dan" }, items.Select(i => i.QueueItemInfo.CalleeName));
                Assert.Equal(2, items[1].QueueItemInfo.ItemPhones.Count);
                Assert.All(items, i => Assert.False(i.UncompatibleScenario, i.ScenarioErrorTooltip));

                // RequestId is not among the header columns. It is set after the import and
                // expected back after XlsxWorker saves and reloads the items.
                items[1].QueueItemInfo.RequestId = 77;
                new XlsxWorker(settings).SaveQueueToXlsx(items, dir.File("out.xlsx"));
                BlockingList<QueueItem> again = new XlsxWorker(settings).ImportQueue(dir.File("out.xlsx"), settings);
                Assert.Equal(new[] { "Ann", "Dan" }, again.Select(i => i.QueueItemInfo.CalleeName));
                Assert.Equal("0604;0605", again[1].QueueItemInfo.ItemPhonesString);
                Assert.Equal(25, again[1].QueueItemOptions.RingTime);
                Assert.Equal(77, again[1].QueueItemInfo.RequestId);

                // A priority that is no number fails the whole import, and the result says why.
                using (var wb = new XLWorkbook(dir.File("q.xlsx")))
                {
                    // Row 3, column 4 is Bob's PRIORITY. Bob has no phone and would be left out
                    // anyway, yet the bad number still makes ImportQueue return null.
                    wb.Worksheet(1).Cell(3, 4).SetValue("high");
                    wb.SaveAs(dir.File("bad.xlsx"));
                }
                Assert.Null(CsvWorker.ImportQueue(dir.File("bad.xlsx"), settings));
                Assert.False(string.IsNullOrEmpty(CsvWorker.result));
            }
        }

        [Fact]
        public void CsvCheckReportsRowsWithoutCalleeOrPhone()
        {
            using (var dir = new WorkDir())
            {
                File.WriteAllText("bad.csv", "CALLEENAME,ITEMPHONESSTRING,SCENARIONAME\r\nAnn,0601,greet\r\n,0602,greet\r\nBob,,greet\r\n");
                // CheckFile needs no settings. RowNr counts data rows from 1 after the header:
                // ",0602,greet" is row 2 and "Bob,,greet" is row 3, while Ann, row 1, has no
                // error.
                var errors = CsvWorker.CheckFile("bad.csv");
                Assert.Equal(new[] { 2, 3 }, errors.Select(e => e.RowNr));
                Assert.Equal("Field: CALLEENAME", errors[0].MissMatchedField);
                Assert.Equal("Field: ITEMPHONESSTRING", errors[1].MissMatchedField);

                File.WriteAllText("one.csv", "CALLEENAME;ITEMPHONESSTRING\r\nAnn;0601\r\n");
                // A header split by ";" gives one "No fields" entry instead of per-row errors.
                Assert.Equal("No fields", CsvWorker.CheckFile("one.csv").Single().MissMatchedField);
            }
        }
    }
}

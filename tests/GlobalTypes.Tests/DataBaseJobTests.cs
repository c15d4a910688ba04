/*
 * Runs the database job end to end against a PG server. It loads the schema, imports a CSV queue
 * and writes each item to the input table, reads the new rows back and turns them into queue
 * items. It then writes a queue report and checks a user key. The steps share static state of
 * DataBaseJob, so order matters: the constructor and SetupPG_DataBaseConnectionString must come
 * before any query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using GlobalTypes.Configurations;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.DB;
using GlobalTypes.IVR;
using GlobalTypes.Queue.Queue;
using Xunit;

namespace GlobalTypes.Tests
{
    public class DataBaseJobTests
    {
        [SkippableFact]
        public void QueueIsWrittenToTheInputTableReadBackAndReported()
        {
            using (var pg = new PgServer())
            using (var dir = new WorkDir())
            {
                pg.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
                dir.Wav(Path.Combine("Sounds", "greet.wav"));
                new IvrConfiguration().SetNewDefault("greet", PhoneKey.Star);
                pg.Execute("INSERT INTO ocm_userkeys VALUES ('0601', '1234')");

                var settings = new Settings
                {
                    UseDB = true, UseMS_DB = false, PG_IP = pg.Host, PG_Port = pg.Port, PG_Login = pg.User,
                    PG_BaseName = pg.Database, PG_TableName = "ocm_input", MS_TableName = "ocm_input"
                };
                // The instance is thrown away; only what its constructor stores for the static
                // methods used below matters.
                new DataBaseJob(settings);
                DataBaseJob.SetupPG_DataBaseConnectionString();
                Assert.Contains("Phones", DataBaseJob.GetDataBaseFields("ocm_input").Rows.Cast<DataRow>().Select(r => r["Column_Name"].ToString()));

                File.WriteAllText("q.csv", "CALLEENAME,ITEMPHONESSTRING,GROUP,PRIORITY,VARIABLESSTRING,PREFIX,RINGTIME,REPEATPAUSETIME,SCENARIONAME,TRIES,MINLISTENEDPERCENT,CONFIRMBUTTON,QUEUEITEMSTARTSTR\r\n" +
                    "Ann,0601;0602,G1,1,,,20,40,greet,4,70,,\r\nBob,0603,G1,1,,,20,40,nosuch,2,70,,\r\n", Encoding.UTF8);
                // Both rows are expected to be written with "OK", Bob's included even though his
                // scenario does not exist. The scenario check only shows up later, in
                // DataTableWorker.
                foreach (var item in CsvWorker.ImportQueue("q.csv", settings))
                    Assert.Equal("OK", DataBaseJob.ProcessItemInput(item));

                pg.Execute("INSERT INTO ocm_input (\"Callee\", \"State\") VALUES ('held', 2)");  // not new: not read, not taken
                // Only the two imported rows come back. The second call returning no rows shows
                // that reading changes the state of the rows it returns, so each new row is read
                // once.
                DataTable fresh = DataBaseJob.GetNewItems("ocm_input");
                Assert.Equal(2, fresh.Rows.Count);
                Assert.Equal(0L, pg.Scalar("SELECT count(*) FROM ocm_input WHERE \"State\" = 1"));   // taken
                Assert.Equal(1L, pg.Scalar("SELECT count(*) FROM ocm_input WHERE \"State\" = 2"));
                Assert.Empty(DataBaseJob.GetNewItems("ocm_input").Rows.Cast<DataRow>());

                var items = new DataTableWorker().ImportQueue(fresh, settings);
                Assert.Equal(new[] { "Ann", "Bob" }, items.Select(i => i.QueueItemInfo.CalleeName));
                Assert.Equal("0601;0602", items[0].QueueItemInfo.ItemPhonesString);
                Assert.Equal(4, items[0].QueueItemOptions.Tries);
                Assert.False(items[0].UncompatibleScenario, items[0].ScenarioErrorTooltip);
                Assert.True(items[1].UncompatibleScenario);                                  // its scenario does not exist

                var queue = new QueueData { QueueName = "camp", QueueID = Guid.NewGuid(), StartTime = DateTime.Now.AddMinutes(-1), EndTime = DateTime.Now, ItemsQty = 2, State = QueueStates.finished };
                string reported = null;
                DataBaseJob.EventDatabaseReportCompleted += name => reported = name;
                // The report event passes the database name, and the report row stores ItemsQty,
                // 2, as QueueItems.
                DataBaseJob.ProcessQueueData(queue, true);
                Assert.Equal(pg.Database, reported);
                Assert.Equal(2, pg.Scalar("SELECT \"QueueItems\" FROM ocm_report WHERE \"Queue\" = 'camp'"));

                // Phone 0601 has the stored key 1234 from above. The keys 1, 2, 3, 4, Hash are
                // accepted for it, while 1, 2 alone are refused.
                Assert.True(IvrGlobalEvents.OnEventDB_ValidationRequested(new List<PhoneKey> { PhoneKey.One, PhoneKey.Two, PhoneKey.Three, PhoneKey.Four, PhoneKey.Hash }, "0601"));
                Assert.False(IvrGlobalEvents.OnEventDB_ValidationRequested(new List<PhoneKey> { PhoneKey.One, PhoneKey.Two }, "0601"));
            }
        }
    }
}

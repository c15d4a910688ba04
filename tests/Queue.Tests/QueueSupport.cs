using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GlobalTypes.Configurations.IVR;
using GlobalTypes.Configurations.SIP;
using GlobalTypes.IVR;
using NAudio.Wave;
using Npgsql;
using Shared;
using SyroNix.CLI;
using Xunit;

namespace Queue.Tests
{
    /// <summary>
    /// A core as the service builds it, started in the test output folder (the program folder,
    /// with the shipped settings.xml). The licence refuses, so the test grants the channels
    /// itself (settings.ocm), as the licence would, and adds its own call managers for accounts
    /// on a sipp peer. Reports go to a folder of the test's own. The console is captured and
    /// typed input is given per command.
    /// </summary>
    internal sealed class QueueRig : IDisposable
    {
        private static int accountIndex = 400;
        private readonly ProgramFolder folder;
        private readonly ConsoleCapture console;

        public readonly SyroNix.Core Core;
        public readonly string Work;

        static QueueRig()
        {
            ProgramFolder.Use();
        }

        /// <param name="ocm">the channels the licence would grant</param>
        /// <param name="settings">the settings file's elements to change before the start, e.g. "UseDB" → "true"</param>
        public QueueRig(int ocm, Dictionary<string, string> settings = null)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            folder = new ProgramFolder();
            if (settings != null)
            {
                string text = System.IO.File.ReadAllText(ProgramFolder.SettingsPath);
                foreach (KeyValuePair<string, string> setting in settings)
                {
                    string element = "<" + setting.Key + ">" + System.Security.SecurityElement.Escape(setting.Value) + "</" + setting.Key + ">";
                    text = Regex.IsMatch(text, "<" + setting.Key + ">")
                        ? Regex.Replace(text, "<" + setting.Key + ">[^<]*</" + setting.Key + ">", element.Replace("$", "$$"))
                        : text.Replace("</Settings>", "  " + element + "\n</Settings>");
                }
                System.IO.File.WriteAllText(ProgramFolder.SettingsPath, text);
            }
            Work = Path.Combine(Path.GetTempPath(), "queue-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Work);
            console = new ConsoleCapture(string.Empty);

            try
            {
                Core = new SyroNix.Core("", true, false);
            }
            catch
            {
                folder.Dispose();
                console.Dispose();
                throw;
            }
            // Behind the licence check: the channels the licence would grant.
            Core.settings.ocm = ocm;
            Core.settings.FullLogFile = Path.Combine(Work, "Reports");
            Core.settings.SIP_IP = "127.0.0.1";
            Core.settings.RtpStartPort = 46000;
            SyroNix.Core.ocm_SIP_Accounts = new List<SipAccount>();
        }

        public string Text => console.Text;

        /// <summary>
        /// Runs one command line as typed, with the answers to its questions; returns what it
        /// printed.
        /// </summary>
        public string Command(string command, params string[] typed)
        {
            int from = console.Length;
            Console.SetIn(new StringReader(string.Join("\n", typed) + "\n"));
            Assert.True(Commander.Command(command, Core), command);
            return console.Text.Substring(from);
        }

        /// <summary>
        /// A call manager for an account on the sipp peer, active as the core activates one.
        /// </summary>
        public CallManager.CallManager AddCallManager(int sippPort)
        {
            SipAccount account = new SipAccount
            {
                accountID = Guid.NewGuid(),
                AccountName = "queue" + accountIndex,
                ID = "100",
                Password = "secret",
                Extension = "100",
                Server = "127.0.0.1:" + sippPort,
                AccountIndex = Interlocked.Increment(ref accountIndex)
            };
            SyroNix.Core.ocm_SIP_Accounts.Add(account);
            CallManager.CallManager callManager = new CallManager.CallManager(Core.settings, account, Core.queueData);
            Core.ActiveCallManagers.Add(callManager);
            Assert.True(Wait.Until(() => callManager.sipClient.sipConnections != null, 3000));
            return callManager;
        }

        /// <summary>
        /// A queue file in the test's folder.
        /// </summary>
        public string File(string name, string text)
        {
            string path = Path.Combine(Work, name);
            System.IO.File.WriteAllText(path, text, new UTF8Encoding(false));
            return path;
        }

        public void Dispose()
        {
            try
            {
                Core.Dispose();
            }
            finally
            {
                folder.Dispose();
                console.Dispose();
            }
        }
    }

    /// <summary>
    /// An IVR scenario in Scenarios/ (where the queue reads it): one node that plays a short
    /// tone; hearing 80 % of it makes the call successful; then it hangs up.
    /// </summary>
    internal static class TestScenario
    {
        public static string Tone()
        {
            string name = "queuetest";
            string wav = Path.Combine("Sounds", name + ".wav");
            if (!File.Exists(Path.Combine("Scenarios", name + ".scn")))
            {
                Directory.CreateDirectory("Sounds");
                Directory.CreateDirectory("Scenarios");
                using (WaveFileWriter writer = new WaveFileWriter(wav, new WaveFormat(8000, 16, 1)))
                {
                    for (int i = 0; i < 8000; i++)
                        writer.WriteSample((float)(0.5 * Math.Sin(2 * Math.PI * 1000 * i / 8000)));
                }
                IvrNodePoint start = new IvrNodePoint(0, 0, PhoneKey.None);
                IvrNodePoint none = new IvrNodePoint(-1, -1, PhoneKey.None);
                IvrNodeBase node = new IvrNodeBase(false, start, wav, null, new List<IvrAction>(), "node0", false, 1000, null, null, 80, "en",
                    new ExitPointer(none, none, none, ExitInstructions.Disconnect, ExitInstructions.Disconnect, ExitInstructions.Disconnect), false);
                IvrStepBase step = new IvrStepBase("queue test", 5000, 0, new List<IvrNodeBase> { node }) { StepStartNodePoint = start };
                IvrConfiguration configuration = new IvrConfiguration { ScenarioName = name, steps = new List<IvrStepBase> { step }, startNodePoint = start };
                Serializaton.SerializeObjToXml(configuration, Path.Combine("Scenarios", name + ".scn"));
            }
            return name;
        }
    }

    /// <summary>
    /// A fresh database on the PostgreSQL named by SYRONIX_TEST_PG (the test is skipped when it is
    /// not set).
    /// </summary>
    internal sealed class PgDatabase : IDisposable
    {
        public readonly NpgsqlConnectionStringBuilder Server;
        public readonly string Name = "queue_" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public PgDatabase()
        {
            string given = Environment.GetEnvironmentVariable("SYRONIX_TEST_PG");
            Skip.If(string.IsNullOrEmpty(given), "SYRONIX_TEST_PG is not set.");
            Server = new NpgsqlConnectionStringBuilder(given);
            Execute(Server.ConnectionString, "CREATE DATABASE " + Name);
        }

        /// <summary>
        /// The settings file's elements that put the core on this database.
        /// </summary>
        public Dictionary<string, string> Settings()
        {
            return new Dictionary<string, string>
            {
                ["UseDB"] = "true",
                ["PG_IP"] = Server.Host,
                ["PG_Port"] = Server.Port.ToString(),
                ["PG_Login"] = Server.Username,
                ["PG_BaseName"] = Name,
                ["PG_TableName"] = "ocm_input",
                ["MS_TableName"] = "ocm_input"
            };
        }

        /// <summary>
        /// The tables of the schema shipped beside the program.
        /// </summary>
        public void CreateTables()
        {
            Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        /// <param name="values">the values of @p0, @p1, …</param>
        public void Execute(string sql, params object[] values)
        {
            Execute(new NpgsqlConnectionStringBuilder(Server.ConnectionString) { Database = Name }.ConnectionString, sql, values);
        }

        /// <param name="values">the values of @p0, @p1, …</param>
        public object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server.ConnectionString) { Database = Name }.ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = Command(connection, sql, values))
                    return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            Execute(Server.ConnectionString, "DROP DATABASE IF EXISTS " + Name + " WITH (FORCE)");
        }

        private static void Execute(string connectionString, string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = Command(connection, sql, values))
                    command.ExecuteNonQuery();
            }
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object[] values)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            return command;
        }
    }
}

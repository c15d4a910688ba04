/*
 * Gives one test its own PostgreSQL database on 127.0.0.1. If SYRONIX_TEST_PG holds a connection
 * string, a new database is made on that server. Otherwise initdb and pg_ctl set up a throwaway
 * cluster in the temp folder on a free port. The admin connection string creates a database with a
 * unique name, and ConnectionString points at it. Dispose clears the connection pools, then either
 * stops and deletes the cluster or drops the database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Npgsql;
using Xunit;

namespace GlobalTypes.Tests
{
    /// <summary>
    /// A PostgreSQL database for one test on 127.0.0.1: a fresh database on the server named by
    /// SYRONIX_TEST_PG, or else a throwaway cluster started with initdb/pg_ctl (the test is skipped
    /// when neither is there).
    /// </summary>
    public sealed class PgServer : IDisposable
    {
        /// <summary>
        /// This connection string points at the server's own database; it is used to create the
        /// test database and drop it again.
        /// </summary>
        private readonly string adminConnection;
        /// <summary>
        /// This stays null when SYRONIX_TEST_PG is set; Dispose uses that to choose between
        /// stopping the cluster and dropping the database.
        /// </summary>
        private readonly string cluster;
        private readonly string pgBin;
        public string Host { get; }
        public int Port { get; }
        public string User { get; }
        public string Database { get; }

        public PgServer()
        {
            // The "N" format gives lower-case hex with no dashes, so "gt_" plus 12 hex characters
            // can go into the SQL unquoted.
            Database = "gt_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            string given = Environment.GetEnvironmentVariable("SYRONIX_TEST_PG");
            if (string.IsNullOrEmpty(given))
            {
                pgBin = FindPgBin();
                // Skip.If ends the test as skipped before any folder or process is made.
                Skip.If(pgBin == null, "No PostgreSQL: set SYRONIX_TEST_PG or put initdb and pg_ctl on PATH.");
                cluster = Path.Combine(Path.GetTempPath(), "gt-pg-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(cluster);
                int port = FreePort();
                // As root, the folder is handed to the postgres user, because initdb will run as
                // that user.
                if (Environment.UserName == "root")
                    Run("chown", "postgres \"" + cluster + "\"");
                // "-A trust" lets local connections in without a password, and the superuser is
                // named postgres.
                Pg("initdb", "-D \"" + cluster + "\" -A trust -U postgres");
                // "-w" waits until the server accepts connections, "-k /tmp" sets the socket
                // folder, and the log goes inside the cluster folder, which is deleted with it.
                Pg("pg_ctl", "-D \"" + cluster + "\" -l \"" + Path.Combine(cluster, "server.log") + "\" -o \"-p " + port + " -k /tmp -c listen_addresses=127.0.0.1\" -w start");
                given = "Host=127.0.0.1;Port=" + port + ";Username=postgres;Database=postgres";
            }
            var b = new NpgsqlConnectionStringBuilder(given);
            Host = b.Host;
            Port = b.Port;
            User = b.Username;
            adminConnection = b.ConnectionString;
            // The database is created through the admin connection, because the new database
            // cannot be connected to until it exists.
            Execute(adminConnection, "CREATE DATABASE " + Database);
        }

        /// <summary>
        /// This keeps the admin connection's host, port and user, but swaps in the test database.
        /// </summary>
        public string ConnectionString =>
            new NpgsqlConnectionStringBuilder(adminConnection) { Database = Database }.ConnectionString;

        public void Execute(string sql) => Execute(ConnectionString, sql);

        /// <summary>
        /// Each call opens its own connection and returns the first column of the first row.
        /// </summary>
        public object Scalar(string sql)
        {
            using (var c = new NpgsqlConnection(ConnectionString))
            {
                c.Open();
                using (var cmd = new NpgsqlCommand(sql, c)) return cmd.ExecuteScalar();
            }
        }

        private static void Execute(string connection, string sql)
        {
            using (var c = new NpgsqlConnection(connection))
            {
                c.Open();
                using (var cmd = new NpgsqlCommand(sql, c)) cmd.ExecuteNonQuery();
            }
        }

        private static string FindPgBin()
        {
            // Directories on PATH are searched first, and the first one holding both tools wins.
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
                if (File.Exists(Path.Combine(dir, "initdb")) && File.Exists(Path.Combine(dir, "pg_ctl")))
                    return dir;
            // The fallback takes each versioned folder's bin, keeps those with initdb, and picks
            // the last by descending path string.
            if (Directory.Exists("/usr/lib/postgresql"))
                return Directory.GetDirectories("/usr/lib/postgresql").Select(d => Path.Combine(d, "bin"))
                    .Where(d => File.Exists(Path.Combine(d, "initdb"))).OrderByDescending(d => d).FirstOrDefault();
            return null;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a port; the listener is stopped at once, so the port is only
            // free, not reserved.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // initdb and the server refuse to run as root, so as root they run as the postgres user.
        private void Pg(string tool, string args)
        {
            string exe = Path.Combine(pgBin, tool);
            if (Environment.UserName == "root")
                Run("runuser", "-u postgres -- \"" + exe + "\" " + args);
            else
                Run(exe, args);
        }

        private static void Run(string file, string args)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                // An exit code other than zero, or a run longer than 60 s, throws with the
                // standard error text.
                if (!p.WaitForExit(60000) || p.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + args + " failed: " + err);
            }
        }

        public void Dispose()
        {
            // Pooled connections are closed first, because PostgreSQL will not drop a database
            // that still has open connections.
            NpgsqlConnection.ClearAllPools();
            if (cluster != null)
            {
                // An immediate stop skips a clean shutdown; failures are ignored so that the
                // folder is still deleted.
                try { Pg("pg_ctl", "-D \"" + cluster + "\" -m immediate stop"); } catch (InvalidOperationException) { }
                try { Directory.Delete(cluster, true); } catch (IOException) { }
            }
            else
            {
                // On a shared server only the test's own database is dropped; IF EXISTS covers a
                // database that was never created.
                try { Execute(adminConnection, "DROP DATABASE IF EXISTS " + Database); } catch (NpgsqlException) { }
            }
        }
    }
}

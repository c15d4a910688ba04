/*
 * Reads and writes the call-queue input and report tables on SQL Server or PostgreSQL, choosing
 * the engine on each call from settings.UseMS_DB and opening a fresh connection that is disposed
 * when the call ends. The constructor stores the settings and subscribes to the IVR key-validation
 * event. After that, one of the two Setup methods must run: it builds the connection string and
 * then, through SetRequestIdField and SetupQueryStrings, the static SQL texts that every record
 * and update path reuses. GetNewItems pulls new rows from an input table and marks them taken.
 * ProcessItem, ProcessItemInput and ProcessQueueData open a connection and hand it to private
 * writers that fill parameters from a QueueItem or QueueData. PostgreSQL paths reuse the SQL
 * Server texts after rewriting brackets as double quotes. All state is static, so each new
 * instance replaces the settings and logger for every caller and adds one more event subscription.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using Npgsql;

using LaNet.TCP.TcpConsole;

using GlobalTypes.Queue.Queue;
using GlobalTypes.Queue.Item;
using GlobalTypes.Configurations.AppSettings;
using GlobalTypes.Log;

using GlobalTypes;
using GlobalTypes.AppData;
using GlobalTypes.IVR;
using GlobalTypes.Helpers;
using log4net;

namespace GlobalTypes.DB {
    /// <summary>
    /// The constructor only writes static fields. The event handler is the sole member that uses
    /// the instance.
    /// </summary>
    public class DataBaseJob {
        /// <summary>
        /// Built by SetupMS_DataBaseConnectionString and read by every SQL Server path. It stays
        /// null until that method runs.
        /// </summary>
        public static string ms_connectionString;
        /// <summary>
        /// Built by SetupPG_DataBaseConnectionString and read by every PostgreSQL path. It stays
        /// null until that method runs.
        /// </summary>
        public static string pg_connectionString;
        public static SqlConnectionStringBuilder MS_ConnectionStringBuilder { get; set; }
        public static NpgsqlConnectionStringBuilder PG_ConnectionStringBuilder { get; set; }

        /// <summary>
        /// Set by the constructor. Every use goes through ?. so a call made before construction
        /// just skips logging.
        /// </summary>
        private static ILog logger;

        /// <summary>
        /// Shared configuration read by nearly every method, including to choose between the SQL
        /// Server and PostgreSQL branches.
        /// </summary>
        private static GlobalTypes.Configurations.AppSettings.Settings settings;
        /// <summary>
        /// The SQL texts below are built once by SetupQueryStrings and stay null until a Setup
        /// method has run.
        /// </summary>
        private static string insertreport = null;
        private static string updatereport = null;
        private static string insertinput = null;
        private static string pgupdatereport = null;
        private static string requestId = string.Empty;
        private static string requestIdParam = string.Empty;
        private static string updRequestId = string.Empty;
        /// <summary>
        /// Besides storing settings and logger, this hooks the instance handler to the global
        /// validation event. Each new instance adds another handler.
        /// </summary>
        public DataBaseJob(GlobalTypes.Configurations.AppSettings.Settings _settings) {
            settings = _settings;
            logger = LogManager.GetLogger("dbmodule");
            IvrGlobalEvents.EventDbValidationRequested += IvrGlobalEvents_EventValidationRequested;
        }
        /// <summary>
        /// Raised by ProcessQueueData with the database name once the queue row has been written or
        /// its error has been logged.
        /// </summary>
        public static event DataBaseReportCompletedHandler EventDatabaseReportCompleted;
        /// <summary>
        /// Must run before any SQL Server operation. It fills ms_connectionString, then inspects
        /// the table and builds the SQL texts.
        /// </summary>
        public static void SetupMS_DataBaseConnectionString() {
            MS_ConnectionStringBuilder = new SqlConnectionStringBuilder();
            MS_ConnectionStringBuilder.DataSource = settings.MS_IP;

            // SQL Server takes a port as "server,port" inside DataSource. For example, port 1500
            // turns DataSource "srv" into "srv,1500". A port of 0 or 1234 leaves DataSource
            // without a port.
            if (settings.MS_Port != 0 && settings.MS_Port != 1234) {
                MS_ConnectionStringBuilder.DataSource += "," + settings.MS_Port; 
            }

            MS_ConnectionStringBuilder.InitialCatalog = settings.MS_BaseName;
            // A one-second connect timeout applies to every Open on this engine, so an unreachable
            // server fails fast with an exception.
            MS_ConnectionStringBuilder.ConnectTimeout = 1;
            // Only this exact string, spelled as written, selects integrated security. Any other
            // value, null included, logs in with MS_Login and MS_Psw.
            if (settings.MS_Auth == "Windows Aunthentication") {
                MS_ConnectionStringBuilder.IntegratedSecurity = true;
            } else {
                MS_ConnectionStringBuilder.IntegratedSecurity = false;
                MS_ConnectionStringBuilder.UserID = settings.MS_Login;
                MS_ConnectionStringBuilder.Password = settings.MS_Psw;
            }

            // The string must be stored before SetRequestIdField, because GetDataBaseFields opens
            // its connection with it.
            ms_connectionString = MS_ConnectionStringBuilder.ConnectionString;
            SetRequestIdField();
        }

        /// <summary>
        /// Must run before any PostgreSQL operation. It fills pg_connectionString from a local
        /// builder and then prepares the SQL texts as the SQL Server setup does.
        /// </summary>
        public static void SetupPG_DataBaseConnectionString() {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = settings.PG_IP;
            builder.Port = settings.PG_Port;
            builder.Username = settings.PG_Login;
            builder.Password = settings.PG_Psw;
            builder.Database = settings.PG_BaseName;
            // A short timeout, as for SQL Server; Npgsql needs whole seconds left after connecting to
            // read the server's types, so 1 second would always time out.
            builder.Timeout = 3;
            // Stored before SetRequestIdField for the same reason as on the SQL Server side: the
            // column lookup connects with it.
            pg_connectionString = builder.ConnectionString;
            SetRequestIdField();
        }
        /// <summary>
        /// Looks up the table's columns and, if one is named requestid in any letter case, fills
        /// the three fragments. Either way, it then rebuilds the SQL texts. The fragments are only
        /// ever set, never cleared, so a later call keeps them.
        /// </summary>
        private static void SetRequestIdField() {
            // GetDataBaseFields returns null when the lookup fails. A using block accepts null,
            // and the check below then leaves the fragments empty.
            using (DataTable dtFields = settings.UseMS_DB ? GetDataBaseFields(settings.MS_TableName) : GetDataBaseFields(settings.PG_TableName)) {
                // The Contains test also covers a table that came back without the expected
                // column.
                if (dtFields!=null&&dtFields.Columns.Contains("Column_Name")) {
                    foreach (DataRow dr in dtFields.Rows) {
                        // The lowercase comparison matches RequestId, REQUESTID or any other
                        // casing.
                        if (dr["Column_Name"].ToString().ToLower() == "requestid") {
                            requestId = ",[RequestId]";
                            requestIdParam = ",@RequestId";
                            updRequestId = ",RequestId = @RequestId";
                            break;
                        }

                    }
                }
            }
            // Runs after the fragment search so the texts include RequestId whenever the column
            // exists.
            SetupQueryStrings();
            // Echoes the built SQL Server texts to the console. The PostgreSQL update text is not
            // printed.
            Console.WriteLine(insertinput);
            Console.WriteLine(insertreport);
            Console.WriteLine(updatereport);
        }
        /// <summary>
        /// All four texts take their table name from MS_TableName, whichever engine is in use. The
        /// report table name is derived by lowercasing and replacing "input" with "report". For
        /// example, "OCM_Input" becomes "ocm_report".
        /// </summary>
        private static void SetupQueryStrings() {
            // The input row is written with State supplied by SetItemInputParameters, which is 1.
            // The trailing SELECT SCOPE_IDENTITY() returns a value that ExecuteNonQuery discards.
            insertinput = "INSERT into " + settings.MS_TableName +
                      " ([Callee],[CalleeId],[Queue],[Phones],[GroupName],[Priority],[Variables],[Prefix],[RingTime],[PauseTime],[Scenario],[Attempts],[ListenPercents],[ConfirmButton],[ItemStart],[IsRecordRequired]" + requestId + ",[State])" +
                      "VALUES(@callee,@calleeid,@queue,@phones,@groupname,@priority,@variables,@prefix,@ringtime,@pausetime,@scenario,@attempts,@listenpercents,@confirmbutton,@itemstart,@isrecordrequired" + requestIdParam + ",@State); SELECT SCOPE_IDENTITY()";
            // Ends with "WHERE ItemId = " so UpdateItem can append "@itemid". The SET list carries
            // no ItemId, so the key is bound separately.
            updatereport = "UPDATE " + settings.MS_TableName.ToLower().Replace("input", "report")
                      + " SET AnsweredPhone =@answeredphone,AnswerTime =@answertime,Attempts = @attempts,State = @state,ListenedTime_ms =@listenedtime_ms,ErrorCode = @errorcode,IsConfirmed = @isconfirmed,RecordFile = @recordfile,StartTime = @starttime,EnteredButtons =@enteredbuttons,CollectedKeys =@collectedkeys,IsTransfered = @istransfered,TransferDest = @transferdest,IsNewState = @isnewstate" + updRequestId + " WHERE ItemId = ";
            // PostgreSQL variant of updatereport with quoted column names. It carries no RequestId
            // fragment.
            pgupdatereport = "UPDATE " + settings.MS_TableName.ToLower().Replace("input", "report")
                      + " SET \"AnsweredPhone\" =@answeredphone,\"AnswerTime\" =@answertime,\"Attempts\" = @attempts,\"State\" = @state,\"ListenedTime_ms\" =@listenedtime_ms,\"ErrorCode\" = @errorcode,\"IsConfirmed\" = @isconfirmed,\"RecordFile\" = @recordfile,\"StartTime\" = @starttime,\"EnteredButtons\" = @enteredbuttons,\"CollectedKeys\" = @collectedkeys,\"IsTransfered\" = @istransfered,\"TransferDest\" = @transferdest,\"IsNewState\" = @isnewstate WHERE \"ItemId\" = ";
            // Shared by per-item report rows (RecordItem) and queue-summary rows
            // (RecordQueueData). Each setter supplies every parameter named here.
            insertreport = "INSERT into " + settings.MS_TableName.ToLower().Replace("input", "report")
                      + " ([Callee],[CalleeId],[ItemId],[Queue],[QueueId],[QueueStart],[QueueEnd],[QueueItems],[AnsweredPhone],[AnswerTime],[Attempts],[State],[ListenedTime_ms],[ErrorCode],[IsConfirmed],[RecordFile],[EnqueueTime],[StartTime],[EnteredButtons],[CollectedKeys],[IsTransfered],[TransferDest],[IsNewState]" + requestId + ")"
                      + "VALUES(@callee,@calleeid,@itemid,@queue,@queueid,@queuestart,@queueend,@queueitems,@answeredphone,@answertime,@attempts,@state,@listenedtime_ms,@errorcode,@isconfirmed,@recordfile,@enqueuetime,@starttime,@enteredbuttons,@collectedkeys,@istransfered,@transferdest,@isnewstate" + requestIdParam + "); SELECT SCOPE_IDENTITY()";
        }
        /// <summary>
        /// Used only for console and log output. The string is parsed with the generic builder, the
        /// Password key is dropped, and the rest is rebuilt. Null or empty input is returned
        /// unchanged. A string with no password, as with integrated security, comes back with its
        /// keys intact.
        /// </summary>
        private static string HidePassword(string connectionString) {
            if (string.IsNullOrEmpty(connectionString)) { return connectionString; }
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            builder.Remove("Password");
            return builder.ConnectionString;
        }
        /// <summary>
        /// Returns the rows to process and marks them taken, both in the database and in the
        /// returned table. ExtendedProperties["IsAppend"] ends true if any row had IsAppend true.
        /// With all set, every row is read and every row is set to 0. A read or open failure
        /// returns an empty or partial table. A connection still closed after Open returns null.
        /// </summary>
        public static DataTable GetNewItems(string ocmInputTable, bool all = false) {
            // "State" is quoted so PostgreSQL matches the mixed-case column. State 1 is the value
            // SetItemInputParameters writes for new input rows.
            string whereClause = " WHERE \"State\" = 1";
            if (all) { whereClause = string.Empty; }

            DataTable dt = new DataTable();
            // The property is added before any database work, so even an empty or failed result
            // carries it as false.
            dt.ExtendedProperties.Add("IsAppend", false);
            // The table name comes from the caller and is concatenated into the SQL text.
            string sql = "SELECT * FROM " + ocmInputTable + whereClause;

            if (settings.UseMS_DB) {
                using (SqlConnection connection = new SqlConnection()) {
                    try {
                        connection.ConnectionString = ms_connectionString;

                        using (SqlDataAdapter dataAdapter = new SqlDataAdapter(sql, connection)) {
                            try {
                                // Fill opens the closed connection itself and closes it again
                                // afterwards. That is why the update step below calls Open
                                // explicitly.
                                dataAdapter.Fill(dt);
                                // The console echo depends on the queueChanges log category. The
                                // debug log is written only when rows were found.
                                if (RegistrationData.LogCategories.Contains(LogCategory.queueChanges)) {
                                    TcpConsole.WriteLine("\r\nDB readed. Rows: " + dt.Rows.Count + "\r\nConnection string: " + HidePassword(ms_connectionString) + "\r\nQuery : " + sql);
                                }
                                if(dt.Rows.Count>0)
                                logger?.Debug("\r\nDB readed. Rows: " + dt.Rows.Count + "\r\nConnection string: " + HidePassword(ms_connectionString) + "\r\nQuery : " + sql);
                            }
                            catch (Exception ex) {
                                TcpConsole.WriteLine("\r\nDB Reading error.\r\n" + ex.Message);
                                logger?.Error("DB Reading error"+ex);
                                // A failed read returns the empty table without marking any rows.
                                return dt;
                            }


                            // Once IsAppend turns true, it stays true, and a NULL counts as false.
                            // For example, rows with IsAppend NULL, false and true leave the
                            // property true.
                            foreach (DataRow dr in dt.Rows) {
                                if (!Convert.ToBoolean(dt.ExtendedProperties["IsAppend"])) {
                                    dt.ExtendedProperties["IsAppend"] = (dr["IsAppend"] != DBNull.Value && Convert.ToBoolean(dr["IsAppend"]) == true);
                                }
                                // This in-memory change mirrors the database update below, so the
                                // caller sees the rows as State 0.
                                dr["State"] = 0; // Set state From NEW to INPROGRESS for avoid race condition
                            }

                        }
                    } catch (Exception ex) {
                        TcpConsole.WriteLine("\r\nDB Opening error.\r\n" + ex.Message);
                        logger?.Error("DB Opening error" + ex);
                        return dt;
                    }

                    // Only the rows just read are set to 0; a row added since stays new.
                    string SQL = "UPDATE " + ocmInputTable + " SET State = 0 WHERE ID = @id";
                    // One command is reused for all rows, with only the @id value swapped on each
                    // pass.
                    using (SqlCommand command = new SqlCommand(SQL, connection)) {
                        // The 0 is a placeholder. Each row's ID replaces it before execution.
                        command.Parameters.AddWithValue("@id", 0);
                        // Reopens the connection that Fill closed. A failure here throws out of
                        // the method rather than returning a closed connection.
                        connection.Open();

                        if (connection.State != ConnectionState.Open) {
                            TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                            return null;
                        }

                        // One try wraps the whole loop, so the first failing update stops the
                        // rest. Those rows keep their database State while the returned table
                        // already shows 0.
                        try { foreach (DataRow dr in dt.Rows) { command.Parameters["@id"].Value = dr["ID"]; command.ExecuteNonQuery(); } } catch (Exception ex) { TcpConsole.WriteLine("\r\nDB Update error.\r\n" + ex.Message); logger?.Error("DB Update error" + ex); }
                    }

                    // Marks every row Unchanged, so the State edits do not appear as pending
                    // changes to any later adapter update.
                    dt.AcceptChanges();
                    return dt;
                }
            } else {
                // Same flow as the SQL Server branch, but without the debug log or error logging.
                // The update loop below has no catch, so its errors reach the caller.
                using (NpgsqlConnection connection = new NpgsqlConnection()) {
                    try {
                        connection.ConnectionString = pg_connectionString;

                        using (NpgsqlDataAdapter dataAdapter = new NpgsqlDataAdapter(sql, connection)) {
                            try {
                                dataAdapter.Fill(dt);
                                if (RegistrationData.LogCategories.Contains(LogCategory.queueChanges)) {
                                    TcpConsole.WriteLine("\r\nDB readed. Rows: " + dt.Rows.Count + "\r\nConnection string: " + HidePassword(pg_connectionString) + "\r\nQuery : " + sql);
                                }
                            } catch (Exception ex) {
                                TcpConsole.WriteLine("\r\nDB Reading error.\r\n" + ex.Message);
                                return dt;
                            }

                            foreach (DataRow dr in dt.Rows) {
                                // IsAppend as in the SQL Server branch.
                                if (!Convert.ToBoolean(dt.ExtendedProperties["IsAppend"])) {
                                    dt.ExtendedProperties["IsAppend"] = (dr["IsAppend"] != DBNull.Value && Convert.ToBoolean(dr["IsAppend"]) == true);
                                }
                                dr["State"] = 0; // Set state From NEW to INPROGRESS for avoid race condition
                            }
                        }
                    } catch (Exception ex) {
                        TcpConsole.WriteLine("\r\nDB Opening error.\r\n" + ex.Message);
                        return dt;
                    }

                    // ID is unquoted, so PostgreSQL folds it to lowercase and the table needs an
                    // id column in that case.
                    string SQL = "UPDATE " + ocmInputTable + " SET \"State\" = 0 WHERE ID = @id";
                    using (NpgsqlCommand command = new NpgsqlCommand(SQL, connection)) {
                        command.Parameters.AddWithValue("@id", 0);
                        connection.Open();

                        if (connection.State != ConnectionState.Open) {
                            TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                            return null;
                        }

                        // Any update error leaves the using blocks, disposing the command and
                        // connection, and propagates to the caller.
                        foreach (DataRow dr in dt.Rows) { command.Parameters["@id"].Value = dr["ID"]; command.ExecuteNonQuery(); }
                    }

                    // As in the SQL Server branch, the in-memory State edits are accepted so the
                    // table shows no pending changes.
                    dt.AcceptChanges();
                    return dt;
                }
            }
        }
        /// <summary>
        /// Writes one call item to the report table: an insert when update is false, otherwise an
        /// update keyed by ItemId. Nothing happens when UseDB is off. An exception from Open
        /// reaches the caller, while errors from the insert or update are caught inside the
        /// helpers.
        /// </summary>
        public static void ProcessItem(QueueItem item, Boolean update = false) {
            if (!settings.UseDB) { return; }

            if (settings.UseMS_DB) {
                using (SqlConnection connection = new SqlConnection()) {
                    connection.ConnectionString = ms_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        return;
                    }

                    // Both helpers take the connection as object and pick the command type by its
                    // runtime type.
                    if (!update) { RecordItem(item, connection); } else { UpdateItem(item, connection); }
                }
            } else {
                using (NpgsqlConnection connection = new NpgsqlConnection()) {
                    connection.ConnectionString = pg_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        return;
                    }

                    if (!update) { RecordItem(item, connection); } else { UpdateItem(item, connection); }
                }
            }
        }
        /// <summary>
        /// Inserts a report row for one item using insertreport. Errors are written to the console
        /// and logged, not thrown.
        /// </summary>
        private static void RecordItem(QueueItem item, Object connection) {
            if (!settings.UseDB) { return; }

            if (connection is SqlConnection) {
                using (SqlCommand command = new SqlCommand(insertreport, connection as SqlConnection)) {
                    SetRecordItemParameters(item, command);
                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Item record error.\r\n" + ex.Message); logger?.Error("DB Item record error"+ex); }
                }
            }

            if (connection is NpgsqlConnection) {
                // Converts the SQL Server text for PostgreSQL. For example, "[Callee]" becomes
                // "\"Callee\"", and the trailing "SELECT SCOPE_IDENTITY()" is removed, leaving
                // only the closing semicolon.
                using (NpgsqlCommand command = new NpgsqlCommand(insertreport.Replace('[', '"').Replace(']', '"').Replace("SELECT SCOPE_IDENTITY()", ""), connection as NpgsqlConnection)) {
                    SetRecordItemParameters(item, command);
                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Item record error.\r\n" + ex.Message); logger?.Error("DB Item record error" + ex); }
                }
            }
        }
        /// <summary>
        /// Updates the report row whose ItemId matches the item. The SQL Server branch writes
        /// failures to the console only, while the PostgreSQL branch also logs them.
        /// </summary>
        private static void UpdateItem(QueueItem item, Object connection) {
            if (!settings.UseDB) { return; }

            if (connection is SqlConnection) {
                // Appending "@itemid" completes the "WHERE ItemId = " tail left by
                // SetupQueryStrings.
                SqlCommand command = new SqlCommand(updatereport + "@itemid", connection as SqlConnection);
                try {
                    SetUpdateItemParameters(item, command);
                    // ItemID is bound as its string form, after all the SET parameters.
                    command.Parameters.AddWithValue("@itemid", item.ItemID.ToString());

                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Item update error.\r\n" + ex.Message); }
                } finally { command?.Dispose(); }
            }

            if (connection is NpgsqlConnection) {
                // Uses the quoted PostgreSQL text directly, so no bracket rewriting is needed
                // here.
                using (NpgsqlCommand command = new NpgsqlCommand(pgupdatereport + "@itemid", connection as NpgsqlConnection)) {
                    SetUpdateItemParameters(item, command);
                    command.Parameters.AddWithValue("@itemid", item.ItemID.ToString());

                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Item update error.\r\n" + ex.Message); logger?.Error("DB Item update error" + ex); }
                }
            }
        }

        /// <summary>
        /// Returns a status text instead of throwing for insert errors: "DB not used", "Couldn't
        /// open DB!", "OK" or "Error. " plus the message for an insert, and "Updated." for an
        /// update. The insert goes to the input table with State 1, where GetNewItems will later
        /// pick it up. The update path writes to the report table through UpdateItem.
        /// </summary>
        public static string ProcessItemInput(QueueItem item, Boolean update = false) {
            if (!settings.UseDB) { return "DB not used"; }

            if (settings.UseMS_DB) {
                using (SqlConnection connection = new SqlConnection()) {
                    connection.ConnectionString = ms_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        logger?.Error("DB opening error");
                        return "Couldn't open DB!";
                    }

                    // result starts empty and is filled through ref by RecordItemInput.
                    if (!update) { string result = string.Empty; RecordItemInput(item, connection, ref result); return result; } else { UpdateItem(item, connection); return "Updated."; }
                }
            } else {
                using (NpgsqlConnection connection = new NpgsqlConnection()) {
                    connection.ConnectionString = pg_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        return "Couldn't open DB!";
                    }

                    if (!update) { string result = string.Empty; RecordItemInput(item, connection, ref result); return result; } else { UpdateItem(item, connection); return "Updated."; }
                }
            }
        }

        /// <summary>
        /// Inserts the item into the input table. result becomes "OK" only after ExecuteNonQuery
        /// succeeds. On failure, it holds the error message and the method returns early.
        /// </summary>
        private static void RecordItemInput(QueueItem item, Object connection, ref string result) {
            if (connection is SqlConnection) {
                using (SqlCommand command = new SqlCommand(insertinput, connection as SqlConnection)) {
                    SetItemInputParameters(item, command);

                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Item Input record error.\r\n" + ex.Message); logger?.Error("DB Item Input record error" + ex); result = "Error. " + ex.Message; return; }

                    result = "OK";
                }
            }

            if (connection is NpgsqlConnection) {
                // Same bracket-to-quote rewriting and SCOPE_IDENTITY removal as for insertreport.
                using (NpgsqlCommand command = new NpgsqlCommand(insertinput.Replace('[', '"').Replace(']', '"').Replace("SELECT SCOPE_IDENTITY()", ""), connection as NpgsqlConnection)) {
                    SetItemInputParameters(item, command);

                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Item Input record error.\r\n" + ex.Message); logger?.Error("DB Item Input record error" + ex); result = "Error. " + ex.Message; return; }

                    result = "OK";
                }
            }
        }

        /// <summary>
        /// Writes one queue-summary row to the report table, then raises
        /// EventDatabaseReportCompleted with the database name. The event also fires after a failed
        /// insert, because RecordQueueData catches its own errors.
        /// </summary>
        public static void ProcessQueueData(QueueData queueData, Boolean final = false) {
            if (!settings.UseDB) { return; }

            if (settings.UseMS_DB) {
                using (SqlConnection connection = new SqlConnection()) {
                    connection.ConnectionString = ms_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        return;
                    }

                    RecordQueueData(queueData, connection);
                    // Invoked while the connection is still open, so connection.Database holds the
                    // catalog in use.
                    EventDatabaseReportCompleted?.Invoke(connection.Database);
                }
            } else {
                using (NpgsqlConnection connection = new NpgsqlConnection()) {
                    connection.ConnectionString = pg_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        return;
                    }

                    RecordQueueData(queueData, connection);
                    EventDatabaseReportCompleted?.Invoke(connection.Database);
                }
            }
        }
        /// <summary>
        /// Inserts a queue-summary row through the same insertreport text used for items. A
        /// connection of any other type writes nothing.
        /// </summary>
        public static void RecordQueueData(QueueData queueData, Object connection) {
            if (!settings.UseDB) { return; }

            if (connection is SqlConnection) {
                using (SqlCommand command = new SqlCommand(insertreport, connection as SqlConnection)) {
                    SetRecordQueueParameters(queueData, command);

                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Queue record error.\r\n" + ex.Message); logger?.Error("DB Queue record error" + ex); }
                }
            }

            if (connection is NpgsqlConnection) {
                // Same text conversion as RecordItem uses for PostgreSQL.
                using (NpgsqlCommand command = new NpgsqlCommand(insertreport.Replace('[', '"').Replace(']', '"').Replace("SELECT SCOPE_IDENTITY()", ""), connection as NpgsqlConnection)) {
                    SetRecordQueueParameters(queueData, command);

                    try { command.ExecuteNonQuery(); } catch (Exception ex) { TcpConsole.WriteLine("\r\n----------> DB Queue record error.\r\n" + ex.Message); logger?.Error("DB Queue record error"+ex); }
                }
            }
        }

        /// <summary>
        /// Binds every insertreport parameter from a QueueItem. The two branches differ in their
        /// values: SQL Server writes NULL for QueueStart and QueueEnd, while PostgreSQL writes the
        /// queue's times. Flags go to SQL Server as bool and to PostgreSQL as Int16, where true
        /// becomes 1 and false becomes 0.
        /// </summary>
        private static void SetRecordItemParameters(QueueItem item, Object universalCommand) {
            if (universalCommand is SqlCommand) {
                SqlCommand command = universalCommand as SqlCommand;

                command.Parameters.AddWithValue("@Callee", item.QueueItemInfo.CalleeName);
                command.Parameters.AddWithValue("@CalleeId", item.QueueItemInfo.CalleeId);
                command.Parameters.AddWithValue("@Queue", item.Queue.QueueName);
                command.Parameters.AddWithValue("@QueueId", item.Queue.QueueID.ToString());
                command.Parameters.AddWithValue("@QueueStart", DBNull.Value);
                command.Parameters.AddWithValue("@QueueEnd", DBNull.Value);
                command.Parameters.AddWithValue("@QueueItems", item.Queue.ItemsQty);

                command.Parameters.AddWithValue("@ItemId", item.ItemID);
                // A missing current phone is stored as an empty string rather than NULL.
                command.Parameters.AddWithValue("@AnsweredPhone", (item.CurrentPhone == null ? String.Empty : item.CurrentPhone));
                // Boxing a null value gives null, so ?? turns it into DBNull.Value. A plain null
                // would leave the parameter without a value.
                command.Parameters.AddWithValue("@AnswerTime", (object)item.QueueItemCall.CallAnswerTime ?? DBNull.Value);
                command.Parameters.AddWithValue("@Attempts", item.QueueItemInfo.SummaryAttempts);
                command.Parameters.AddWithValue("@State", item.QueueItemState);
                // An unanswered call stores NULL AnswerTime and 0 ms. The span is rounded to whole
                // milliseconds. For example, an answer at 10:00:00.000 and an end at 10:00:05.400
                // give 5400.
                command.Parameters.AddWithValue("@ListenedTime_ms", Helpers.Helpers.GetListenedTime(item.QueueItemCall));
                command.Parameters.AddWithValue("@ErrorCode", item.ErrorCode);
                command.Parameters.AddWithValue("@IsConfirmed", item.QueueItemCall.IsConfirmed);
                // RecordFile is always written as an empty string.
                command.Parameters.AddWithValue("@RecordFile", "");
                command.Parameters.AddWithValue("@EnqueueTime", item.EnqueueueTime);
                command.Parameters.AddWithValue("@StartTime", item.QueueItemStart);
                command.Parameters.AddWithValue("@EnteredButtons", item.QueueItemCall.EnteredButtons);
                command.Parameters.AddWithValue("@CollectedKeys", item.NodeCollectedKeys);
                command.Parameters.AddWithValue("@IsTransfered", item.QueueItemCall.IsTransfered);
                command.Parameters.AddWithValue("@TransferDest", item.QueueItemCall.TransferDestination);
                command.Parameters.AddWithValue("@IsNewState", true);
                // Bound only when the RequestId fragment is in the SQL, so the text and the
                // parameters stay in step.
                if (!string.IsNullOrEmpty(requestId)) {
                    command.Parameters.AddWithValue("@RequestId", item.QueueItemInfo.RequestId);
                }
            } else {
                // Any command that is not a SqlCommand is treated as an NpgsqlCommand here.
                NpgsqlCommand command = universalCommand as NpgsqlCommand;

                command.Parameters.AddWithValue("@Callee", item.QueueItemInfo.CalleeName);
                command.Parameters.AddWithValue("@CalleeId", item.QueueItemInfo.CalleeId);
                command.Parameters.AddWithValue("@Queue", item.Queue.QueueName);
                command.Parameters.AddWithValue("@QueueId", item.Queue.QueueID.ToString());
                command.Parameters.AddWithValue("@QueueStart", item.Queue.StartTime);
                command.Parameters.AddWithValue("@QueueEnd", item.Queue.EndTime);
                command.Parameters.AddWithValue("@QueueItems", item.Queue.ItemsQty);

                command.Parameters.AddWithValue("@ItemId", item.ItemID);
                command.Parameters.AddWithValue("@AnsweredPhone", (item.CurrentPhone == null ? String.Empty : item.CurrentPhone));
                command.Parameters.AddWithValue("@AnswerTime", (object)item.QueueItemCall.CallAnswerTime ?? DBNull.Value);
                command.Parameters.AddWithValue("@Attempts", item.QueueItemInfo.SummaryAttempts);
                // PostgreSQL receives the state as a 16-bit integer.
                command.Parameters.AddWithValue("@State", Convert.ToInt16(item.QueueItemState));
                command.Parameters.AddWithValue("@ListenedTime_ms", Helpers.Helpers.GetListenedTime(item.QueueItemCall));
                command.Parameters.AddWithValue("@ErrorCode", item.ErrorCode);
                // Converts the flag to 1 or 0 for a numeric column.
                command.Parameters.AddWithValue("@IsConfirmed", Convert.ToInt16(item.QueueItemCall.IsConfirmed));
                command.Parameters.AddWithValue("@RecordFile", "");
                command.Parameters.AddWithValue("@EnqueueTime", item.EnqueueueTime);
                command.Parameters.AddWithValue("@StartTime", item.QueueItemStart);
                command.Parameters.AddWithValue("@EnteredButtons", item.QueueItemCall.EnteredButtons);
                command.Parameters.AddWithValue("@CollectedKeys", item.NodeCollectedKeys);
                command.Parameters.AddWithValue("@IsTransfered", Convert.ToInt16(item.QueueItemCall.IsTransfered));
                command.Parameters.AddWithValue("@TransferDest", item.QueueItemCall.TransferDestination);
                command.Parameters.AddWithValue("@IsNewState", Convert.ToInt16(true));
                if (!string.IsNullOrEmpty(requestId)) {
                    command.Parameters.AddWithValue("@RequestId", item.QueueItemInfo.RequestId);
                }
            }
        }
        /// <summary>
        /// Binds insertreport for a queue-level row, filling the item columns with blanks or zeros.
        /// An empty or null queue name is stored as "QND". ItemId is an empty string in both
        /// branches.
        /// </summary>
        private static void SetRecordQueueParameters(QueueData queueData, Object universalCommand) {
            if (universalCommand is SqlCommand) {
                SqlCommand command = universalCommand as SqlCommand;
                command.Parameters.AddWithValue("@Callee", "");
                command.Parameters.AddWithValue("@CalleeId", "");
                command.Parameters.AddWithValue("@Queue", string.IsNullOrEmpty(queueData.QueueName) ? "QND" : queueData.QueueName);
                command.Parameters.AddWithValue("@QueueId", queueData.QueueID.ToString());

                // Any date in the year 2000 counts as unset and becomes NULL. For example, a start
                // in 2000 stores NULL, while one in 2001 is kept.
                if (queueData.StartTime.Year == 2000) {
                    command.Parameters.AddWithValue("@QueueStart", DBNull.Value);
                } else {
                    command.Parameters.AddWithValue("@QueueStart", queueData.StartTime);
                }
                if (queueData.EndTime.Year == 2000) {
                    command.Parameters.AddWithValue("@QueueEnd", DBNull.Value);
                } else {
                    command.Parameters.AddWithValue("@QueueEnd", queueData.EndTime);
                }

                command.Parameters.AddWithValue("@QueueItems", queueData.ItemsQty);

                command.Parameters.AddWithValue("@AnsweredPhone", "");
                command.Parameters.AddWithValue("@AnswerTime", DBNull.Value);
                command.Parameters.AddWithValue("@Attempts", 0);
                // The SQL Server branch leaves EnqueueTime and StartTime NULL for queue rows.
                command.Parameters.AddWithValue("@EnqueueTime", DBNull.Value);
                command.Parameters.AddWithValue("@StartTime", DBNull.Value);
                command.Parameters.AddWithValue("@State", queueData.State);
                command.Parameters.AddWithValue("@ListenedTime_ms", 0);
                command.Parameters.AddWithValue("@ErrorCode", 0);
                command.Parameters.AddWithValue("@IsConfirmed", 0);
                command.Parameters.AddWithValue("@RecordFile", "");
                command.Parameters.AddWithValue("@EnteredButtons", "");
                command.Parameters.AddWithValue("@CollectedKeys", "");
                command.Parameters.AddWithValue("@IsTransfered", 0);
                command.Parameters.AddWithValue("@TransferDest", "");
                command.Parameters.AddWithValue("@ItemId", "");
                command.Parameters.AddWithValue("@IsNewState", true);
                if (!string.IsNullOrEmpty(requestId)) {
                    command.Parameters.AddWithValue("@RequestId", DBNull.Value);
                }
            }

            if (universalCommand is NpgsqlCommand) {
                NpgsqlCommand command = universalCommand as NpgsqlCommand;

                command.Parameters.AddWithValue("@Callee", "");
                // PostgreSQL receives -1 as CalleeId, whereas the SQL Server branch sends an empty
                // string.
                command.Parameters.AddWithValue("@CalleeId", -1);
                command.Parameters.AddWithValue("@Queue", string.IsNullOrEmpty(queueData.QueueName) ? "QND" : queueData.QueueName);
                command.Parameters.AddWithValue("@QueueId", queueData.QueueID.ToString());
                // Unlike the SQL Server branch, no year-2000 check is made, so unset times are
                // stored as they are.
                command.Parameters.AddWithValue("@QueueStart", queueData.StartTime);
                command.Parameters.AddWithValue("@QueueEnd", queueData.EndTime);
                command.Parameters.AddWithValue("@QueueItems", queueData.ItemsQty);

                command.Parameters.AddWithValue("@AnsweredPhone", "");
                // This fixed 1 January 2000 value is used for AnswerTime and StartTime instead of
                // NULL. It falls in the same year that the SQL Server branch treats as unset.
                command.Parameters.AddWithValue("@AnswerTime", new DateTime(2000, 1, 1, 0, 0, 0));
                command.Parameters.AddWithValue("@Attempts", 0);
                command.Parameters.AddWithValue("@State", Convert.ToInt16(queueData.State));
                command.Parameters.AddWithValue("@ListenedTime_ms", 0);
                command.Parameters.AddWithValue("@ErrorCode", 0);
                command.Parameters.AddWithValue("@IsConfirmed", 0);
                command.Parameters.AddWithValue("@RecordFile", "");
                command.Parameters.AddWithValue("@StartTime", new DateTime(2000, 1, 1, 0, 0, 0));
                command.Parameters.AddWithValue("@EnteredButtons", "");
                command.Parameters.AddWithValue("@CollectedKeys", "");
                command.Parameters.AddWithValue("@IsTransfered", 0);
                command.Parameters.AddWithValue("@TransferDest", "");
                command.Parameters.AddWithValue("@ItemId", "");
                // PostgreSQL stores the queue start as EnqueueTime.
                command.Parameters.AddWithValue("@EnqueueTime", queueData.StartTime);
                command.Parameters.AddWithValue("@IsNewState", Convert.ToInt16(true));
                if (!string.IsNullOrEmpty(requestId)) {
                    command.Parameters.AddWithValue("@RequestId", DBNull.Value);
                }
            }
        }

        private static void SetUpdateItemParameters(QueueItem item, Object universalCommand) {
            if (universalCommand is SqlCommand) {
                SqlCommand command = universalCommand as SqlCommand;

                command.Parameters.AddWithValue("@AnsweredPhone", (item.CurrentPhone == null ? String.Empty : item.CurrentPhone));
                command.Parameters.AddWithValue("@AnswerTime", (object)item.QueueItemCall.CallAnswerTime ?? DBNull.Value);
                command.Parameters.AddWithValue("@Attempts", item.QueueItemInfo.SummaryAttempts);
                command.Parameters.AddWithValue("@State", item.QueueItemState);

                command.Parameters.AddWithValue("@ListenedTime_ms", Helpers.Helpers.GetListenedTime(item.QueueItemCall));

                command.Parameters.AddWithValue("@ErrorCode", item.ErrorCode);
                command.Parameters.AddWithValue("@IsConfirmed", item.QueueItemCall.IsConfirmed);
                command.Parameters.AddWithValue("@RecordFile", "");
                command.Parameters.AddWithValue("@StartTime", item.QueueItemStart);
                command.Parameters.AddWithValue("@EnteredButtons", item.SummaryEnteredButtons);
                command.Parameters.AddWithValue("@CollectedKeys", item.NodeCollectedKeys);
                command.Parameters.AddWithValue("@IsTransfered", item.QueueItemCall.IsTransfered);
                command.Parameters.AddWithValue("@TransferDest", item.QueueItemCall.TransferDestination);
                command.Parameters.AddWithValue("@IsNewState", true);
                // Bound only when updRequestId is part of updatereport.
                if (!string.IsNullOrEmpty(requestId)) {
                    command.Parameters.AddWithValue("@RequestId", item.QueueItemInfo.RequestId);
                }
            }

            // No RequestId is bound in this branch, matching pgupdatereport, which has no
            // RequestId fragment.
            if (universalCommand is NpgsqlCommand) {
                NpgsqlCommand command = universalCommand as NpgsqlCommand;

                command.Parameters.AddWithValue("@AnsweredPhone", (item.CurrentPhone == null ? String.Empty : item.CurrentPhone));
                command.Parameters.AddWithValue("@AnswerTime", (object)item.QueueItemCall.CallAnswerTime ?? DBNull.Value);
                command.Parameters.AddWithValue("@Attempts", item.QueueItemInfo.SummaryAttempts);
                command.Parameters.AddWithValue("@State", Convert.ToInt16(item.QueueItemState));

                command.Parameters.AddWithValue("@ListenedTime_ms", Helpers.Helpers.GetListenedTime(item.QueueItemCall));

                command.Parameters.AddWithValue("@ErrorCode", item.ErrorCode);
                command.Parameters.AddWithValue("@IsConfirmed", Convert.ToInt16(item.QueueItemCall.IsConfirmed));
                command.Parameters.AddWithValue("@RecordFile", "");
                command.Parameters.AddWithValue("@StartTime", item.QueueItemStart);
                command.Parameters.AddWithValue("@EnteredButtons", item.SummaryEnteredButtons);
                command.Parameters.AddWithValue("@CollectedKeys", item.NodeCollectedKeys);
                command.Parameters.AddWithValue("@IsTransfered", Convert.ToInt16(item.QueueItemCall.IsTransfered));
                command.Parameters.AddWithValue("@TransferDest", item.QueueItemCall.TransferDestination);
                command.Parameters.AddWithValue("@IsNewState", Convert.ToInt16(true));
            }
        }

        /// <summary>
        /// Binds the lowercase parameters of insertinput from the item's info and options.
        /// </summary>
        private static void SetItemInputParameters(QueueItem item, Object universalCommand) {
            if (universalCommand is SqlCommand) {
                SqlCommand command = universalCommand as SqlCommand;

                command.Parameters.AddWithValue("@callee", item.QueueItemInfo.CalleeName);
                command.Parameters.AddWithValue("@calleeid", item.QueueItemInfo.CalleeId);
                command.Parameters.AddWithValue("@queue", item.Queue.QueueName);
                command.Parameters.AddWithValue("@phones", item.QueueItemInfo.ItemPhonesString);
                command.Parameters.AddWithValue("@groupname", item.QueueItemInfo.Group);
                command.Parameters.AddWithValue("@priority", item.QueueItemInfo.Priority);
                command.Parameters.AddWithValue("@variables", item.QueueItemInfo.VariablesString);
                command.Parameters.AddWithValue("@prefix", item.QueueItemInfo.Prefix);
                command.Parameters.AddWithValue("@ringtime", item.QueueItemOptions.RingTime);
                command.Parameters.AddWithValue("@pausetime", item.QueueItemOptions.RepeatPauseTime);
                command.Parameters.AddWithValue("@scenario", item.QueueItemOptions.ScenarioName);
                command.Parameters.AddWithValue("@attempts", item.QueueItemOptions.Tries);
                command.Parameters.AddWithValue("@listenpercents", item.QueueItemOptions.MinListenedPercent);
                command.Parameters.AddWithValue("@confirmbutton", item.QueueItemOptions.ConfirmButton);
                command.Parameters.AddWithValue("@itemstart", item.QueueItemStart);
                command.Parameters.AddWithValue("@isrecordrequired", item.QueueItemOptions.RecordRequired);
                if (!string.IsNullOrEmpty(requestId)) {
                    command.Parameters.AddWithValue("@RequestId", item.QueueItemInfo.RequestId);
                }
                // State 1 marks the input row as new, which is the value GetNewItems filters on.
                command.Parameters.AddWithValue("@State", 1);
            }

            if (universalCommand is NpgsqlCommand) {
                NpgsqlCommand command = universalCommand as NpgsqlCommand;

                command.Parameters.AddWithValue("@callee", item.QueueItemInfo.CalleeName);
                command.Parameters.AddWithValue("@calleeid", item.QueueItemInfo.CalleeId);
                command.Parameters.AddWithValue("@queue", item.Queue.QueueName);
                command.Parameters.AddWithValue("@phones", item.QueueItemInfo.ItemPhonesString);
                command.Parameters.AddWithValue("@groupname", item.QueueItemInfo.Group);
                command.Parameters.AddWithValue("@priority", item.QueueItemInfo.Priority);
                command.Parameters.AddWithValue("@variables", item.QueueItemInfo.VariablesString);
                command.Parameters.AddWithValue("@prefix", item.QueueItemInfo.Prefix);
                command.Parameters.AddWithValue("@ringtime", item.QueueItemOptions.RingTime);
                command.Parameters.AddWithValue("@pausetime", item.QueueItemOptions.RepeatPauseTime);
                command.Parameters.AddWithValue("@scenario", item.QueueItemOptions.ScenarioName);
                command.Parameters.AddWithValue("@attempts", item.QueueItemOptions.Tries);
                command.Parameters.AddWithValue("@listenpercents", item.QueueItemOptions.MinListenedPercent);
                command.Parameters.AddWithValue("@confirmbutton", item.QueueItemOptions.ConfirmButton);
                command.Parameters.AddWithValue("@itemstart", item.QueueItemStart);
                command.Parameters.AddWithValue("@isrecordrequired", item.QueueItemOptions.RecordRequired);
                if (!string.IsNullOrEmpty(requestId)) {
                    command.Parameters.AddWithValue("@RequestId", item.QueueItemInfo.RequestId);
                }
                // As on SQL Server, the row starts as new with State 1.
                command.Parameters.AddWithValue("@State", 1);
            }
        }
        /// <summary>
        /// Always queries SQL Server through ms_connectionString, whatever UseMS_DB says. The
        /// result is MAX(ID) of the named table. An exception from Open reaches the caller.
        /// </summary>
        public static long GetLastID(string tableName) {
            long nextID = -1;
            using (SqlConnection connection = new SqlConnection()) {
                connection.ConnectionString = ms_connectionString;
                connection.Open();

                if (connection.State != ConnectionState.Open) {
                    TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                    logger?.Error("Couldn't open database connection.");

                    nextID = -2;
                }

                // The table name is concatenated into the SQL text.
                string sql = "SELECT MAX(ID) FROM " + tableName;
                using (SqlCommand command = new SqlCommand(sql, connection)) {
                    // MAX(ID) is taken over the whole table; an empty table has none and gives 0.
                    object maxID = command.ExecuteScalar();
                    nextID = maxID == DBNull.Value ? 0 : Convert.ToInt64(maxID);

                }
            }
            return nextID;
        }

        /// <summary>
        /// Returns true when the table holds at least one row with this userid and keys pair. It
        /// returns false when the connection is not open or the query fails.
        /// </summary>
        public static bool ValidateEnteredKeys(string tableName, string keys, string userid) {
            if (settings.UseMS_DB) {
                using (SqlConnection connection = new SqlConnection()) {
                    connection.ConnectionString = ms_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        logger?.Error("Couldn't open database connection.");

                        return false;
                    }
                    return GetRecord(keys, connection, tableName, userid);
                }
            } else {
                using (NpgsqlConnection connection = new NpgsqlConnection()) {
                    connection.ConnectionString = pg_connectionString;
                    connection.Open();

                    if (connection.State != ConnectionState.Open) {
                        TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                        logger?.Error("Couldn't open database connection.");

                        return false;
                    }
                    return GetRecord(keys, connection, tableName, userid);
                }
            }
        }

        /// <summary>
        /// Runs a parameterised lookup and reports whether any row came back. Errors are logged and
        /// give false, and any other connection type also gives false.
        /// </summary>
        private static bool GetRecord(string keys, Object connection, string tableName, string userid) {
            bool result = false;
            // The columns are unquoted, so on PostgreSQL they match lowercase userid and keys
            // columns.
            string sql = "SELECT * FROM " + tableName + " WHERE userid = @userid AND  keys = @keys";

            if (connection is SqlConnection) {
                using (SqlCommand command = new SqlCommand(sql, connection as SqlConnection)) {
                    command.Parameters.AddWithValue("@userid", userid);
                    command.Parameters.AddWithValue("@keys", keys);
                    try {
                        return command.ExecuteReader().HasRows;
                    } catch (Exception ex) {
                        logger?.Error("DB Get Record error."+ex);
                        return false;
                    }
                }
            }

            if (connection is NpgsqlConnection) {
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection as NpgsqlConnection)) {
                    command.Parameters.AddWithValue("@userid", userid);
                    command.Parameters.AddWithValue("@keys", keys);
                    try {
                        return command.ExecuteReader().HasRows;
                    } catch (Exception ex) {
                        logger?.Error("DB Get Record error." + ex);
                        return false;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns a table with Column_Name and Data_type for one table, in schema dbo on SQL
        /// Server or public on PostgreSQL. An empty argument falls back to MS_TableName. Any
        /// failure, including an exception from Open, returns null.
        /// </summary>
        public static DataTable GetDataBaseFields(string tableName = "") {
            using (DataTable dtColumns = new DataTable()) {
                string tName = settings.MS_TableName;
                if (!string.IsNullOrEmpty(tableName)) {
                    tName = tableName;
                }
                try {
                    if (settings.UseMS_DB) {
                        using (SqlConnection connection = new SqlConnection()) {
                            connection.ConnectionString = ms_connectionString;
                            connection.Open();

                            if (connection.State != ConnectionState.Open) {
                                TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                                return null;
                            }
                            // The USE prefix switches the batch to MS_BaseName before
                            // INFORMATION_SCHEMA is read, whatever catalog the login defaults to.
                            string sql = "USE[" + settings.MS_BaseName + "] "
                                         + "SELECT [Column_Name],[Data_type] FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @tableName";
                            using (SqlDataAdapter dataAdapter = new SqlDataAdapter(sql, connection)) {
                                dataAdapter.SelectCommand.Parameters.AddWithValue("@tableName", tName);
                                try {
                                    dataAdapter.Fill(dtColumns);
                                    return dtColumns;
                                } catch (Exception ex) {
                                    logger?.Error("DB Get databse fields error." + ex);
                                    return null;
                                }
                            }
                        }
                    } else {
                        using (NpgsqlConnection connection = new NpgsqlConnection()) {
                            connection.ConnectionString = pg_connectionString;
                            connection.Open();

                            if (connection.State != ConnectionState.Open) {
                                TcpConsole.WriteLine("\r\nCouldn't open database connection.\r\n");
                                return null;
                            }
                            string sql = " SELECT Column_Name, Data_type FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = 'public' AND TABLE_NAME = @tableName";

                            using (NpgsqlDataAdapter dataAdapter = new NpgsqlDataAdapter(sql, connection)) {
                                // The name is lowercased because PostgreSQL stores unquoted table
                                // names in lowercase. For example, "OCM_Input" is looked up as
                                // "ocm_input".
                                dataAdapter.SelectCommand.Parameters.AddWithValue("@tableName", tName.ToLower());
                                try {
                                    dataAdapter.Fill(dtColumns);
                                    return dtColumns;
                                } catch (Exception ex) {
                                    logger?.Error("DB Get databse fields error." + ex);
                                    return null;
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    logger?.Error("DB Get databse fields global error." + ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Finds the entry "name:value" whose name matches fieldName case-insensitively, and
        /// returns the text after the first colon with leading spaces trimmed. For example,
        /// fieldName "phone" and entry "Phone: 555" give "555". It returns null when no entry
        /// matches. An entry without a colon makes Remove throw.
        /// </summary>
        public static string GetFieldValue(string fieldName, List<string> argumentList) {
            foreach (string argument in argumentList) {
                // Everything before the first colon is taken as the name, so later colons stay in
                // the value.
                if (argument.Remove(argument.IndexOf(":")).ToLower() == fieldName.ToLower())
                    return argument.Remove(0, argument.IndexOf(":") + 1).TrimStart(' ');
            }
            return null;
        }

        /// <summary>
        /// Handles the IVR validation event. It joins the entered keys into one string, removes
        /// '#', and checks the pair against the ocm_userkeys table. An empty key list returns false
        /// without touching the database.
        /// </summary>
        private bool IvrGlobalEvents_EventValidationRequested(List<PhoneKey> enteredKeys, string userid) {
            if (enteredKeys.Count > 0) {
                string dd = IvrAction.KeyListToString(enteredKeys);
                string ss = string.Empty;
                foreach (PhoneKey ph in enteredKeys) {
                    // Each key's string form is appended in the order entered. For example, keys
                    // that convert to "1", "2" and "#" give "12#" here and "12" after the next
                    // step.
                    ss += PhoneKeyConvertor.PhoneKeyToString(ph);
                }
                ss=ss.Replace("#","");
                // The table name is fixed, and the engine follows UseMS_DB through
                // ValidateEnteredKeys.
                if (ValidateEnteredKeys("ocm_userkeys", ss, userid)) { return true; }
            }
            return false;
        }
    }
}

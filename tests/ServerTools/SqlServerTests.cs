/*
 * Exercises CSqlDbServices, CSqlDbUtilities and CSqlDbManager against the SQL Server process that
 * the SqlServerStandIn class fixture starts once for the whole class. Most tests create a database
 * under a name of their own through the master connection, so no two tests touch the same tables.
 * Manager tests first log a client in through CMonitoringManager to get the ticket that
 * CSqlDbManager methods take, and some check that a wrong ticket is refused. Database files,
 * backups, scripts and output files all go into the fixture's data folder, which the fixture
 * deletes when it is disposed.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.IO;
using EVVETIA.GEN.Server.Tools;
using Xunit;
using static EVVETIA.GEN.Tools.EVVETIATools;

namespace Tests.ServerTools
{
    // 007's SQL helpers against the SQL Server stand-in; each test has a database of its own.
    [Collection("Monitoring manager")]
    public class SqlServerTests : IClassFixture<SqlServerStandIn>
    {
        /// <summary>
        /// The fixture instance xUnit hands in; every test in the class shares this one server
        /// process.
        /// </summary>
        readonly SqlServerStandIn sql;
        /// <summary>
        /// A connection to master, used for create, delete, detach, attach, restore and status
        /// calls, which must not run from inside the database they act on.
        /// </summary>
        readonly CSqlDbServices master;
        public SqlServerTests(SqlServerStandIn sql) { this.sql = sql; master = sql.Services("master"); }

        /// <summary>
        /// Creates db with its data and log files in the fixture's Data folder and returns services
        /// bound to it. For example, Created("Hotel1") makes Hotel1.mdf and Hotel1_log.ldf, and the
        /// test fails at once if creation is refused.
        /// </summary>
        CSqlDbServices Created(string db)
        {
            Assert.True(master.CreateDatabase(db, sql.File(db + ".mdf"), sql.File(db + "_log.ldf")));
            return sql.Services(db);
        }

        [Fact]
        public void CreateDatabase_ExistsOnline_ASecondTimeRefused()
        {
            Created("Hotel1");
            Assert.True(File.Exists(sql.File("Hotel1.mdf")) && File.Exists(sql.File("Hotel1_log.ldf")));
            Assert.True(master.DatabaseExists("Hotel1"));
            Assert.Equal("65536", master.GetDatabaseStatus("Hotel1"));   // online, no option bits
            Assert.False(master.DatabaseExists("Nope"));
            // A second create under an existing name is refused even though it names different
            // files, so the database name alone decides.
            Assert.False(master.CreateDatabase("Hotel1", sql.File("Other.mdf"), sql.File("Other_log.ldf")));
        }

        [Fact]
        public void GetDataSet_ThenGetDbVersion_GivesTheNewest()
        {
            CSqlDbServices db = Created("Versions");
            // The batch's CREATE and INSERT statements return no rows, so the test expects the
            // final SELECT's two rows in the first table.
            DataSet ds = db.GetDataSet("CREATE TABLE DBVERSION (version NVARCHAR(20), dateversion DATETIME); " +
                "INSERT INTO DBVERSION VALUES ('1.0', '2024-01-01'); INSERT INTO DBVERSION VALUES ('1.1', '2025-01-01'); SELECT * FROM DBVERSION");
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            // GetDbVersion returns 1.1, the row with the later dateversion.
            Assert.Equal("1.1", db.GetDbVersion("DBVERSION", "version"));
            // A query against a table that does not exist yields an empty string rather than an
            // exception.
            Assert.Equal("", db.GetScalar("SELECT version FROM NOTABLE"));
        }

        [Fact]
        public void Backup_Delete_Restore_BringsTheRowsBack()
        {
            CSqlDbServices db = Created("Saved");
            // The expected 1 is the single row the INSERT affects.
            Assert.Equal(1, db.ExecuteSqlStatement("CREATE TABLE T (a INT); INSERT INTO T VALUES (7)"));
            Assert.True(db.BackupDatabase("Saved", sql.File("Saved.bak")));
            Assert.True(File.Exists(sql.File("Saved.bak")));
            Assert.True(master.DeleteDatabase("Saved"));
            Assert.False(master.DatabaseExists("Saved"));
            Assert.False(master.DeleteDatabase("Saved"));
            Assert.True(master.RestoreDatabase("Saved", sql.File("Saved.bak"), SQLServerType.SQLServer2005));
            // db was built for Saved before the delete, so reading 7 through it after the restore
            // shows the row came back with the backup.
            Assert.Equal("7", db.GetScalar("SELECT a FROM T"));
            // A backup file that does not exist makes RestoreDatabase return false instead of
            // throwing.
            Assert.False(master.RestoreDatabase("Saved", sql.File("Missing.bak"), SQLServerType.SQLServer2005));
        }

        [Fact]
        public void DetachThenAttach_FromTheServersDataFolder()
        {
            Created("Moved");
            // GetSqlDirectory has to report the fixture's DataDir because AttachDatabase looks for
            // the database files in its Data subfolder, where SqlServerStandIn.File puts them.
            Assert.Equal(sql.DataDir, master.GetSqlDirectory(SQLServerType.SQLServer2005));
            Assert.True(master.DetachDatabase("Moved"));
            Assert.False(master.DatabaseExists("Moved"));
            // Attaching takes only the name and server type, so the files must still sit where
            // Created put them.
            Assert.True(master.AttachDatabase("Moved", SQLServerType.SQLServer2005));
            Assert.True(master.DatabaseExists("Moved"));
        }

        [Fact]
        public void SetDatabaseOffline_CleanupDbLogFile_StatusAsTheCodeReadsIt()
        {
            Created("Logs");
            // Called without a server type, CleanupDbLogFile has to leave the database with the
            // status it had right after creation.
            Assert.True(master.CleanupDbLogFile("Logs"));
            Assert.Equal("65536", master.GetDatabaseStatus("Logs"));   // back to full recovery
            // Deleting the log file first means the next call can only succeed if it recreates a
            // missing log.
            File.Delete(sql.File("Logs_log.ldf"));
            Assert.True(master.CleanupDbLogFile("Logs", SQLServerType.SQLServer2005));
            Assert.True(File.Exists(sql.File("Logs_log.ldf")));   // detached, attached, log rebuilt
            Assert.True(master.SetDatabaseOffline("Logs"));
            Assert.Equal("66048", master.GetDatabaseStatus("Logs"));   // 65536 | 512 offline
            // An offline database makes the startup connection check return false rather than
            // throw.
            Assert.False(master.VerifySqlStartupConnection(sql.Server, "Logs", SqlServerStandIn.User, SqlServerStandIn.Password));
        }

        [Fact]
        public void KillActiveConnections_ClosesTheSessionsOfThatDatabase()
        {
            Created("Busy");
            using (var conn = new SqlConnection($"Password={SqlServerStandIn.Password};User ID=sa;Initial Catalog=Busy;Data Source={sql.Server};Pooling=false"))
            {
                conn.Open();
                // The open session on Busy is the one KillActiveConnections has to end, so the
                // next command on that connection throws.
                Assert.True(master.KillActiveConnections("Busy"));
                Assert.Throws<SqlException>(() => new SqlCommand("SELECT 1", conn).ExecuteScalar());
            }
        }

        [Fact]
        public void SqlDbManager_WithATicket_RefusedTicketGivesFalse()
        {
            Created("Managed");
            var mm = new CMonitoringManager();
            ulong ticket = 0;
            // Login fills ticket by reference, and every CSqlDbManager call below needs it.
            Assert.Equal(eMonRetCodes.Success, mm.Login(401, "ws401", eClientType.WebClient, eWinAppType.none, "op", "sess-401", ref ticket));
            var manager = new CSqlDbManager { SqlServices = sql.Services("Managed") };
            Assert.True(manager.DatabaseExists("Managed", ticket));
            Assert.Equal("Managed", manager.GetDatabaseName(ticket));
            // ticket + 1 is a value no login issued, so the same call returns false.
            Assert.False(manager.DatabaseExists("Managed", ticket + 1));
            Assert.Equal(eMonRetCodes.Success, mm.Logout(401, eClientType.WebClient, eWinAppType.none, ticket));
        }

        [Fact]
        public void WrongPassword_FailsAtOnce()
        {
            var sw = Stopwatch.StartNew();
            // A wrong password makes DatabaseExists return false instead of throwing.
            Assert.False(sql.Services("master", "wrong").DatabaseExists("master"));
            // Switching to a database that does not exist yields a DataSet with no tables.
            Assert.Empty(master.GetDataSet("USE Nope SELECT 1").Tables);
            // Both failures have to come back within five seconds.
            Assert.True(sw.Elapsed.TotalSeconds < 5);
            var utilities = new CSqlDbUtilities(sql.Server, "master", SqlServerStandIn.User, "wrong");
            // CSqlDbUtilities lets the same login failure surface as an exception, unlike
            // CSqlDbServices.
            Assert.ThrowsAny<Exception>(() => utilities.DatabaseExists("master"));
        }

        // 22: stored procedures, through CSqlDbManager with a ticket from CMonitoringManager's Login

        CSqlDbManager Manager(string db, ulong client, out ulong ticket)
        {
            // Logs in with a new CMonitoringManager under the client number the caller passes;
            // each test uses its own number, 402 to 405. It then creates db and binds a manager to
            // it.
            ticket = 0;
            Assert.Equal(eMonRetCodes.Success, new CMonitoringManager().Login(client, "ws" + client, eClientType.WebClient, eWinAppType.none, "op", "sess", ref ticket));
            return new CSqlDbManager { SqlServices = Created(db) };
        }

        /// <summary>
        /// Writes a script that creates TRANSACTIONS and adds one row per argument, dated that many
        /// days before now, with the day count used as both ID and MOREINFO. For example,
        /// Transactions(40, 10) gives rows with IDs 40 and 10.
        /// </summary>
        string Transactions(params int[] daysAgo)
        {
            string script = sql.File("transactions.sql");
            // GO ends the CREATE batch, so the table exists before the INSERT lines are parsed.
            File.WriteAllText(script, "CREATE TABLE TRANSACTIONS (ID INT, TRANSACTDATE DATETIME, OPERATIONID INT, TRANSSTATUSID INT, MOREINFO NVARCHAR(100))\nGO\n");
            foreach (int d in daysAgo)
                File.AppendAllText(script, $"INSERT INTO TRANSACTIONS VALUES ({d}, '{DateTime.Now.AddDays(-d):yyyy-MM-dd HH:mm:ss}', 141, 0, '{d} days ago');\n");
            return script;
        }

        [Fact]
        public void UpdateDatabase_RunsTheScript_AFailingOneGivesFalse()
        {
            ulong ticket;
            CSqlDbManager manager = Manager("Updated", 402, out ticket);
            string error = null;
            // The script runs through the manager's stored procedure, and its output goes to
            // out.txt.
            Assert.True(manager.UpdateDatabase("Updated", Transactions(1, 2), sql.File("out.txt"), ticket, ref error));
            Assert.Equal("2", manager.SqlServices.GetScalar("SELECT COUNT(*) FROM TRANSACTIONS"));
            // The output file records the row count reported for each INSERT.
            Assert.Contains("(1 rows affected)", File.ReadAllText(sql.File("out.txt")));
            File.WriteAllText(sql.File("bad.sql"), "INSERT INTO NOTABLE VALUES (1)");
            // A script that fails makes UpdateDatabase return false and set error, while the
            // server's message is still written to the output file.
            Assert.False(manager.UpdateDatabase("Updated", sql.File("bad.sql"), sql.File("bad.txt"), ticket, ref error));
            Assert.Contains("not properly executed", error);
            Assert.Contains("Invalid object name 'NOTABLE'", File.ReadAllText(sql.File("bad.txt")));
        }

        [Fact]
        public void ProceduresByRpc_ResultsAndOutputValues_UnknownOneFails()
        {
            CSqlDbServices db = Created("Rpc");
            // GetDataSet with null parameters runs sp_who; the test expects at least one session
            // whose dbname is Rpc.
            Assert.Contains(db.GetDataSet("sp_who", null).Tables[0].Rows.Cast<DataRow>(), r => (string)r["dbname"] == "Rpc");
            File.WriteAllText(sql.File("select.sql"), "SELECT 'one' AS a");
            // Keys are the procedure's parameter names. @outError starts at a non-empty value, so
            // the empty value read back afterwards shows the procedure wrote it.
            var args = new Hashtable { ["@sqlServerName"] = sql.Server, ["@dbName"] = "Rpc", ["@inFile"] = sql.File("select.sql"), ["@outFile"] = sql.File("select.txt"), ["@outError"] = "none" };
            // args goes by ref so output parameter values are written back into the Hashtable.
            DataSet ds = db.QueryByStoredProc("spUpdateDatabase", "Rpc", ref args);
            Assert.Equal("one", ds.Tables[0].Rows[0]["a"]);
            Assert.Equal("", args["@outError"]);
            // An unknown procedure returns -1 instead of throwing.
            Assert.Equal(-1, db.ExecuteStoredProc("spNope", null));
        }

        [Fact]
        public void PurgeByDays_RemovesOlderRowsOnly()
        {
            ulong ticket;
            CSqlDbManager manager = Manager("Purged", 403, out ticket);
            string error = null;
            Assert.True(manager.UpdateDatabase("Purged", Transactions(40, 10), sql.File("purge.txt"), ticket, ref error));
            // With 30 days, the 40-day row is older and is removed while the 10-day row stays, so
            // the only ID left is 10.
            Assert.True(manager.ExecutePurgeByDayOrMonth(30, 1, ticket, 60));
            Assert.Equal("10", manager.SqlServices.GetScalar("SELECT ID FROM TRANSACTIONS"));
            // The schedule info ends with the MOREINFO of the remaining row.
            Assert.EndsWith(" - 10 days ago", manager.GetLastScheduleInfo(ticket));
        }

        [Fact]
        public void BackupByProcedure_CanBeRestored()
        {
            ulong ticket;
            CSqlDbManager manager = Manager("Weekly", 404, out ticket);
            Assert.True(manager.ExecuteBackupKeepLastWeek(sql.File("Weekly.bak"), ticket));
            Assert.True(File.Exists(sql.File("Weekly.bak")));
            // Restoring the file shows that the procedure wrote a usable backup, not just some
            // file.
            Assert.True(master.RestoreDatabase("Weekly", sql.File("Weekly.bak"), SQLServerType.SQLServer2005));
            // a backup the procedure fails to write is no success
            Assert.False(manager.ExecuteBackupKeepLastWeek(sql.File("missing/Weekly.bak"), ticket, 120));
        }

        [Fact]
        public void PurgeJob_CreatedThenDeleted_ABadActiveTimeRefused()
        {
            ulong ticket;
            CSqlDbManager manager = Manager("Jobs", 405, out ticket);
            // Counts the msdb job rows named PurgeTransactions, so it reads 1 while the job exists
            // and 0 once it is removed.
            Func<string> jobs = () => manager.SqlServices.GetScalar("SELECT COUNT(*) FROM msdb.dbo.sysjobs WHERE name = 'PurgeTransactions'");
            Assert.True(manager.CreateJobPurgeTransactions(true, 30, ticket));
            Assert.Equal("1", jobs());
            // The same call with false deletes the job that the call with true created.
            Assert.True(manager.CreateJobPurgeTransactions(false, 30, ticket));
            Assert.Equal("0", jobs());
            // abc is not a valid active time, so the backup job is refused.
            Assert.False(manager.CreateJobBackupKeepLastWeek(SQLServerType.SQLServer2005, "abc", ticket));
        }
    }
}

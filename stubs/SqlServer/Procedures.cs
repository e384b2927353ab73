// Stand-in for SQL Server: the stored procedures it serves, called by EXEC in a batch or as RPC requests
// (parameters in and out, result sets, return status): the system procedures 007 calls (sp_who, sp_attach_db,
// sp_detach_db, msdb's sp_delete_job) and, in their plainest working form, the product database's procedures that
// 007 calls (spUpdateDatabase, spExecuteBackupKeepLastWeek, spExecutePurge, spCreateJob*). Jobs are recorded in
// msdb's sysjobs; no SQL Agent runs them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public partial class Session
    {
        /// <summary>
        /// Serves a fixed table of procedures, keyed case-insensitively by name, each with
        /// parameter declarations and a body; Call binds a request's parameters to those
        /// declarations and runs the body, and Parameters exposes the same declarations as
        /// INFORMATION_SCHEMA.PARAMETERS rows.
        /// </summary>
        delegate int Body(Session s, Dictionary<string, Param> p, List<Outcome> outs);

        class Proc
        {
            public string[] Params;   // "@name type [OUT] [= default]"
            public Body Body;
        }

        static readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase)
        {
            ["sp_who"] = new Proc { Params = new[] { "@loginame nvarchar(128) = NULL" }, Body = (s, p, outs) => { outs.Add(new Outcome { Table = Who(s, (string)p["@loginame"].Value) }); return 0; } },
            ["sp_attach_db"] = new Proc
            {
                Params = new[] { "@dbname nvarchar(128)", "@filename1 nvarchar(260)", "@filename2 nvarchar(260) = NULL" },
                Body = (s, p, outs) =>
                {
                    // Only two file names are declared here, whereas SQL Server's sp_attach_db
                    // takes up to sixteen.
                    string name = (string)p["@dbname"].Value, file = Local((string)p["@filename1"].Value);
                    if (Catalog.Find(name) != null) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                    if (!File.Exists(file)) throw new SqlError(5120, "Unable to open the physical file \"" + file + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
                    // the log is rebuilt beside the data file where none is named
                    Catalog.Add(name, file, Local((string)p["@filename2"].Value) ?? Path.Combine(Path.GetDirectoryName(file), name + "_log.ldf"));
                    return 0;
                }
            },
            ["sp_detach_db"] = new Proc
            {
                Params = new[] { "@dbname nvarchar(128)", "@skipchecks nvarchar(10) = NULL", "@keepfulltextindexfile nvarchar(10) = NULL" },
                Body = (s, p, outs) =>
                {
                    string name = (string)p["@dbname"].Value;
                    Catalog.Db db = Catalog.Find(name);
                    if (db == null) throw new SqlError(15010, "The database '" + name + "' does not exist. Supply a valid database name. To see available databases, use sys.databases.");
                    // The database is removed even while sessions are using it, and @skipchecks
                    // and @keepfulltextindexfile are ignored; SQL Server refuses to detach a
                    // database that is in use.
                    Catalog.Remove(db.Name);
                    return 0;
                }
            },
            ["sp_delete_job"] = new Proc
            {
                Params = new[] { "@job_name nvarchar(128)" },
                Body = (s, p, outs) =>
                {
                    // Only @job_name is declared, whereas SQL Server's sp_delete_job can also
                    // identify the job by @job_id.
                    string job = (string)p["@job_name"].Value;
                    if (s.Sql("DELETE FROM msdb.sysjobs WHERE name = @job_name", Args(p)).Count == 0)
                        throw new SqlError(14262, "The specified @job_name ('" + job + "') does not exist.");
                    return 0;
                }
            },
            // runs the SQL file's batches (split on GO) in @dbName, writes what they gave to @outFile; stops at a failing statement
            ["spUpdateDatabase"] = new Proc
            {
                Params = new[] { "@sqlServerName nvarchar(128)", "@dbName nvarchar(128)", "@inFile nvarchar(260)", "@outFile nvarchar(260)", "@outError nvarchar(4000) OUT" },
                Body = (s, p, outs) =>
                {
                    s.Db = Existing((string)p["@dbName"].Value).Name;
                    var text = new StringBuilder();
                    try
                    {
                        foreach (string batch in Regex.Split(File.ReadAllText(Local((string)p["@inFile"].Value)), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                            foreach (Outcome o in s.Run(batch, null))
                            {
                                if (o.Error != null)
                                {
                                    text.AppendLine("Msg " + o.Error.Number + ", Level " + o.Error.Class + ", State 1: " + o.Error.Message);
                                    p["@outError"].Value = o.Error.Message;
                                    outs.Add(o);
                                    return 1;
                                }
                                if (o.Table != null)
                                {
                                    text.AppendLine(string.Join("\t", o.Table.Names));
                                    foreach (object[] row in o.Table.Rows) text.AppendLine(string.Join("\t", row));
                                }
                                if (o.Table != null || o.Count >= 0) text.AppendLine("(" + (o.Table?.Rows.Count ?? o.Count) + " rows affected)");
                                if (o.NewDb == null) outs.Add(o);
                            }
                        p["@outError"].Value = "";
                        return 0;
                    }
                    finally { File.WriteAllText(Local((string)p["@outFile"].Value), text.ToString()); }
                }
            },
            ["spExecuteBackupKeepLastWeek"] = new Proc
            {
                Params = new[] { "@file nvarchar(260)", "@dbname nvarchar(128) = NULL" },
                Body = (s, p, outs) =>
                {
                    Copy(Existing((string)p["@dbname"].Value ?? s.Db).File, Local((string)p["@file"].Value), "BACKUP");
                    return 0;
                }
            },
            // deletes the TRANSACTIONS rows older than @frequency months (@unitType 0 or none) or days (1)
            ["spExecutePurge"] = new Proc
            {
                Params = new[] { "@frequency int", "@unitType int = NULL" },
                Body = (s, p, outs) =>
                {
                    int n = Convert.ToInt32(p["@frequency"].Value);
                    DateTime cut = Convert.ToInt32(p["@unitType"].Value ?? 0) == 1 ? DateTime.Now.AddDays(-n) : DateTime.Now.AddMonths(-n);
                    outs.Add(s.Sql("DELETE FROM TRANSACTIONS WHERE julianday(TRANSACTDATE) < julianday(@cut)",
                        new Dictionary<string, object> { ["@cut"] = cut.ToString("yyyy-MM-dd HH:mm:ss") }));
                    return 0;
                }
            },
            ["spCreateJobBackup"] = new Proc
            {
                Params = new[] { "@dbName nvarchar(128)", "@userName nvarchar(128)", "@jobName nvarchar(128)", "@schName nvarchar(128)", "@schType int",
                    "@bkpLocation nvarchar(260)", "@activeStartDate nvarchar(20)", "@activeStartTime nvarchar(20)", "@occursEvery int", "@daysInWeek int",
                    "@dayInMonth int", "@activeEndDate nvarchar(20)", "@activeEndTime nvarchar(20)" },
                Body = (s, p, outs) => s.Job(p["@jobName"].Value, p["@dbName"].Value, "BACKUP DATABASE [" + p["@dbName"].Value + "] TO DISK = N'" + p["@bkpLocation"].Value + "' WITH INIT",
                    string.Format("{0}: type {1}, every {2}, days in week {3}, day in month {4}, from {5} {6} to {7} {8}", p["@schName"].Value, p["@schType"].Value,
                        p["@occursEvery"].Value, p["@daysInWeek"].Value, p["@dayInMonth"].Value, p["@activeStartDate"].Value, p["@activeStartTime"].Value,
                        p["@activeEndDate"].Value, p["@activeEndTime"].Value), p["@userName"].Value)
            },
            ["spCreateJobBackupKeepLastWeek"] = new Proc
            {
                Params = new[] { "@userName nvarchar(128)", "@bkpLocation nvarchar(260)", "@activeTime int" },
                Body = (s, p, outs) => s.Job("BackupKeepLastWeek", s.Db, "EXEC spExecuteBackupKeepLastWeek @file = N'" + p["@bkpLocation"].Value + "'",
                    "daily at " + p["@activeTime"].Value, p["@userName"].Value)
            },
            ["spCreateJobPurge"] = new Proc
            {
                Params = new[] { "@userName nvarchar(128)", "@frequency int" },
                Body = (s, p, outs) => s.Job("PurgeTransactions", s.Db, "EXEC spExecutePurge @frequency = " + p["@frequency"].Value, "daily", p["@userName"].Value)
            },
        };

        static Dictionary<string, object> Args(Dictionary<string, Param> p) => p.ToDictionary(x => x.Key, x => x.Value.Value);

        /// <summary>A job recorded in msdb's sysjobs (one of that name).</summary>
        int Job(object name, object db, string command, string schedule, object owner)
        {
            var args = new Dictionary<string, object> { ["@name"] = name, ["@db"] = db, ["@command"] = command, ["@schedule"] = schedule, ["@owner"] = owner, ["@id"] = Guid.NewGuid().ToString() };
            Sql("DELETE FROM msdb.sysjobs WHERE name = @name", args);
            Sql("INSERT INTO msdb.sysjobs (job_id, name, enabled, description, database_name, command, schedule, owner, date_created) " +
                "VALUES (@id, @name, 1, '', @db, @command, @schedule, @owner, datetime('now', 'localtime'))", args);
            return 0;
        }

        /// <summary>INFORMATION_SCHEMA.PARAMETERS of the procedures served, as QueryByStoredProc reads it.</summary>
        public static IEnumerable<object[]> Parameters()
        {
            foreach (var proc in Procs)
                for (int i = 0; i < proc.Value.Params.Length; i++)
                {
                    Match m = Regex.Match(proc.Value.Params[i], @"^(@\w+) (\w+)(?:\((\d+)\))?( OUT)?");
                    string type = m.Groups[2].Value;
                    yield return new object[] { proc.Key, i + 1, m.Groups[4].Success ? "INOUT" : "IN", "NO", m.Groups[1].Value, type,
                        m.Groups[3].Success ? (object)int.Parse(m.Groups[3].Value) : null, type == "int" ? (object)10 : null, type == "datetime" ? (object)3 : null };
                }
        }

        /// <summary>sp_who: the stand-in's own connections.</summary>
        static Table Who(Session me, string login)
        {
            var t = new Table
            {
                Names = new[] { "spid", "ecid", "status", "loginame", "hostname", "blk", "dbname", "cmd", "request_id" },
                Types = new[] { typeof(short), typeof(short), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int) }
            };
            foreach (Session s in Program.Sessions.Values.Where(x => login == null || x.Login.Equals(login, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.Spid))
                t.Rows.Add(new object[] { s.Spid, (short)0, s == me ? "runnable" : "sleeping", s.Login, s.Host, "0", s.Db, s == me ? "SELECT" : "AWAITING COMMAND", 0 });
            return t;
        }

        /// <summary>Calls a procedure ([db].[dbo].name): binds the parameters by name or position, runs it in db, returns its status.</summary>
        int Call(string proc, List<Param> given, List<Outcome> outs)
        {
            string[] parts = proc.Split('.').Select(x => x.Length == 0 ? x : Name(x)).ToArray();
            string name = parts[parts.Length - 1];
            Proc p;
            if (!Procs.TryGetValue(name, out p)) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            var bound = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < p.Params.Length; i++)
            {
                string decl = p.Params[i], pname = decl.Split(' ')[0];
                // Supplied parameters that match no declaration, and surplus positional ones, are
                // silently dropped here, whereas SQL Server rejects them with an error.
                Param a = given.FirstOrDefault(g => pname.Equals(g.Name, StringComparison.OrdinalIgnoreCase)) ?? (i < given.Count && given[i].Name == null ? given[i] : null);
                if (a == null && !decl.Contains("= NULL"))
                    throw new SqlError(201, "Procedure or function '" + name + "' expects parameter '" + pname + "', which was not supplied.");
                bound[pname] = a ?? new Param { Name = pname };
            }
            string db = Db;
            try
            {
                if (parts.Length == 3 && parts[0].Length > 0) Db = Existing(parts[0]).Name;
                return p.Body(this, bound, outs);
            }
            finally { Db = db; }
        }

        /// <summary>An RPC request: the procedure's results, its output parameters, its return status.</summary>
        void Rpc(TdsReader r, TdsWriter w)
        {
            r.SkipAllHeaders();
            int len = r.U16();
            // A request that names its procedure by ID becomes a '#'-prefixed name that Call
            // cannot find, so it fails with error 2812; SQL Server serves its special procedures,
            // such as sp_executesql, by ID.
            string proc = len == 0xFFFF ? "#" + r.U16() : r.Chars(len);
            r.U16();   // option flags
            var given = new List<Param>();
            var outs = new List<Outcome>();
            int status = 0;
            ushort error = 0;
            try
            {
                while (r.More) given.Add(r.Parameter());
                foreach (Param g in given) if (g.Name.Length == 0) g.Name = null;
                status = Call(proc, given, outs);
            }
            catch (SqlError e) { outs.Add(new Outcome { Error = e }); error = TdsWriter.Error; status = -6; }
            Write(outs, w, 0xFF, false);
            for (int i = 0; i < given.Count; i++)
                if (given[i].Output)
                {
                    Param g = given[i];
                    g.Value = g.Value == null ? null : g.Type == typeof(string) ? Convert.ToString(g.Value) : g.Type == typeof(byte[]) ? g.Value : Convert.ChangeType(g.Value, g.Type);
                    w.ReturnValue((ushort)i, g);
                }
            w.ReturnStatus(status);
            w.Done(error, 0, 0xFE);
        }
    }
}

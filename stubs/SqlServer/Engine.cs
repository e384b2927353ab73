// Stand-in for SQL Server: master's catalog (a SQLite file, Data/master.mdf, with msdb beside it), the statements
// 007 sends in the shapes it sends them (USE, CREATE/DROP/ALTER DATABASE, BACKUP/RESTORE, DBCC, KILL, EXEC of the
// system procedures), and every other statement run on the current database's SQLite file (T-SQL's TOP n as LIMIT n).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Catalog
    {
        public const long Online = 65536, Offline = 512, SingleUser = 4096, TruncLog = 8;   // sysdatabases.status bits
        public static string Dir;
        static string master;

        public class Db { public string Name, File, Log; public long Id, Status; }

        public static SqliteConnection Open(string file)
        {
            var c = new SqliteConnection("Data Source=" + file);
            c.Open();
            return c;
        }

        public static void Exec(SqliteConnection c, string sql, params object[] args)
        {
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = sql;
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>DATA/Data/master.mdf holds the catalog (table databases); master and msdb are in it.</summary>
        public static void Init(string data)
        {
            Dir = Path.Combine(data, "Data");
            Directory.CreateDirectory(Dir);
            master = Path.Combine(Dir, "master.mdf");
            using (var c = Open(master))
                Exec(c, "CREATE TABLE IF NOT EXISTS databases (name TEXT PRIMARY KEY COLLATE NOCASE, dbid INTEGER, " +
                        "status INTEGER, crdate DATETIME, filename TEXT, logfile TEXT)");
            // Only master (dbid 1) and msdb (dbid 4) go into the catalog, so sysdatabases and
            // sys.databases here list neither tempdb nor model, which SQL Server always lists.
            if (Find("master") == null) Add("master", master, Path.Combine(Dir, "mastlog.ldf"), 1);
            if (Find("msdb") == null) Add("msdb", Path.Combine(Dir, "MSDBData.mdf"), Path.Combine(Dir, "MSDBLog.ldf"), 4);
            using (var c = Open(Find("msdb").File))
                Exec(c, "CREATE TABLE IF NOT EXISTS sysjobs (job_id TEXT, name TEXT COLLATE NOCASE, enabled INTEGER, " +
                        "description TEXT, database_name TEXT, command TEXT, schedule TEXT, owner TEXT, date_created DATETIME)");
        }

        public static Db Find(string name)
        {
            using (var c = Open(master))
            using (var cmd = new SqliteCommand("SELECT name, dbid, status, filename, logfile FROM databases WHERE name = @p", c))
            {
                cmd.Parameters.AddWithValue("@p", name);
                using (var r = cmd.ExecuteReader())
                    return r.Read() ? new Db { Name = r.GetString(0), Id = r.GetInt64(1), Status = r.GetInt64(2), File = r.GetString(3), Log = r.GetString(4) } : null;
            }
        }

        public static void Add(string name, string file, string log, long id = 0)
        {
            if (!File.Exists(log)) File.WriteAllBytes(log, new byte[0]);
            using (var c = Open(file)) Exec(c, "PRAGMA user_version = 1");   // a SQLite file with its header written
            using (var c = Open(master))
                Exec(c, "INSERT INTO databases VALUES (@p0, CASE WHEN @p1 > 0 THEN @p1 ELSE (SELECT MAX(dbid) + 1 FROM databases) END, @p2, @p3, @p4, @p5)",
                    name, id == 0 ? (object)0 : id, Online, DateTime.Now, file, log);
        }

        public static void Remove(string name) { using (var c = Open(master)) Exec(c, "DELETE FROM databases WHERE name = @p0", name); }

        public static void SetStatus(string name, long status) { using (var c = Open(master)) Exec(c, "UPDATE databases SET status = @p1 WHERE name = @p0", name, status); }

        /// <summary>The current database's file with the catalog views 007 reads: sysdatabases, sys.databases, sysfiles, sys.database_files.</summary>
        public static SqliteConnection OpenDb(Db db)
        {
            var c = Open(db.File);
            Exec(c, "ATTACH DATABASE @p0 AS cat", master);
            Exec(c, "ATTACH DATABASE @p0 AS msdb", Find("msdb").File);
            Exec(c, "CREATE TEMP VIEW sysdatabases AS SELECT name, dbid, status, crdate, filename FROM cat.databases");
            Exec(c, "CREATE TEMP VIEW sys_databases AS SELECT name, dbid AS database_id, CASE WHEN status & 512 THEN 6 ELSE 0 END AS state, " +
                    "CASE WHEN status & 512 THEN 'OFFLINE' ELSE 'ONLINE' END AS state_desc FROM cat.databases");
            string me = "FROM cat.databases WHERE name = '" + db.Name.Replace("'", "''") + "'";
            Exec(c, "CREATE TEMP VIEW sysfiles AS SELECT 1 AS fileid, name || '_dat' AS name, filename " + me +
                    " UNION ALL SELECT 2, name || '_log', logfile " + me);
            Exec(c, "CREATE TEMP VIEW sys_database_files AS SELECT fileid AS file_id, fileid - 1 AS type, name, filename AS physical_name FROM sysfiles");
            return c;
        }
    }

    public partial class Session
    {
        /// <summary>What one statement gave: a result set, a row count (-1: none), an error or a change of database.</summary>
        public class Outcome { public Table Table; public long Count = -1; public SqlError Error; public string NewDb, OldDb; }

        const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Id = @"(\[(?:[^\]]|\]\])*\]|[\w@#$]+)";
        const string Str = @"N?'((?:[^']|'')*)'";
        static readonly Regex UseRx = new Regex(@"\GUSE\s+" + Id, I), KillRx = new Regex(@"\GKILL\s+(\d+)", I),
            IfRx = new Regex(@"\GIF\s*\((SELECT\b.*?)\)\s*([<>=]+)\s*(-?\d+)\s*BEGIN\b(.*?)\bEND\b", I),
            Boundary = new Regex(@"\G(?:USE|EXEC|EXECUTE|DBCC|BACKUP|RESTORE|KILL|ALTER\s+DATABASE)\b", I);

        static string Name(string id) => id.StartsWith("[") ? id.Substring(1, id.Length - 2).Replace("]]", "]") : id;
        static string Text(string literal) => literal.Replace("''", "'");
        /// <summary>SQL Server takes Windows paths: 007 joins its folders with '\'.</summary>
        static string Local(string path) => path?.Replace('\\', '/');
        static string FilePath(string literal) => Local(Text(literal));

        /// <summary>The reply to a batch, or to the statements of a procedure (DONEINPROC).</summary>
        void Write(List<Outcome> outs, TdsWriter w, byte kind, bool last)
        {
            for (int i = 0; i < outs.Count; i++)
            {
                Outcome o = outs[i];
                ushort more = last && i == outs.Count - 1 ? (ushort)0 : TdsWriter.More;
                if (o.NewDb != null) { w.EnvChange(1, o.NewDb, o.OldDb); w.Done(more, 0, kind); }
                else if (o.Error != null) { w.Message(o.Error); w.Done((ushort)(more | TdsWriter.Error), 0, kind); }
                else if (o.Table != null) { w.Result(o.Table); w.Done((ushort)(more | TdsWriter.Count), o.Table.Rows.Count, kind, 0xC1); }
                else w.Done((ushort)(more | (o.Count >= 0 ? TdsWriter.Count : 0)), Math.Max(o.Count, 0), kind, 0xC3);
            }
            if (outs.Count == 0 && last) w.Done(0, 0, kind);
        }

        /// <summary>Runs a batch statement by statement; an error ends its statement only, as in SQL Server.</summary>
        public List<Outcome> Run(string sql, Dictionary<string, object> args)
        {
            var outs = new List<Outcome>();
            int pos = 0;
            while (true)
            {
                while (pos < sql.Length && (char.IsWhiteSpace(sql[pos]) || sql[pos] == ';')) pos++;
                if (pos >= sql.Length) return outs;
                Match m;
                try
                {
                    if ((m = IfRx.Match(sql, pos)).Success)
                    {
                        pos += m.Length;
                        long left = Convert.ToInt64(Sql(m.Groups[1].Value, args).Table.Rows[0][0]), right = long.Parse(m.Groups[3].Value);
                        int cmp = left.CompareTo(right);
                        string op = m.Groups[2].Value;
                        if (op.Contains("<") && cmp < 0 || op.Contains(">") && cmp > 0 || op.Contains("=") && cmp == 0 || op == "<>" && cmp != 0)
                            outs.AddRange(Run(m.Groups[4].Value, args));
                        continue;
                    }
                    if ((m = UseRx.Match(sql, pos)).Success) { pos += m.Length; outs.Add(Use(Name(m.Groups[1].Value))); continue; }
                    if ((m = KillRx.Match(sql, pos)).Success) { pos += m.Length; outs.Add(Kill(short.Parse(m.Groups[1].Value))); continue; }
                    int end = End(sql, pos);
                    string stmt = sql.Substring(pos, end - pos).Trim();
                    pos = end;
                    outs.AddRange(Statement(stmt, args));
                }
                catch (SqlError e) { outs.Add(new Outcome { Error = e }); }
                catch (SqliteException e)
                {
                    string msg = e.Message.Replace("\r", "").Replace("\n", " ");
                    m = Regex.Match(msg, "no such table: (\\S+)");
                    // Any other SQLite failure becomes error 50000 with SQLite's own message,
                    // where SQL Server would raise its specific error number and text.
                    outs.Add(new Outcome { Error = m.Success ? new SqlError(208, "Invalid object name '" + m.Groups[1].Value + "'.") : new SqlError(50000, msg) });
                }
            }
        }

        /// <summary>Where the statement at pos ends: a ';' or the next statement that 007 writes without one.</summary>
        static int End(string s, int pos)
        {
            int depth = 0;
            for (int i = pos; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    for (i++; i < s.Length && !(s[i] == close && (i + 1 >= s.Length || s[i + 1] != close)); i++)
                        if (s[i] == close) i++;
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-') while (i < s.Length && s[i] != '\n') i++;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && c == ';') return i;
                else if (depth == 0 && i > pos && !char.IsLetterOrDigit(s[i - 1]) && s[i - 1] != '_' && Boundary.IsMatch(s, i)) return i;
            }
            return s.Length;
        }

        Outcome Use(string name)
        {
            Catalog.Db db = Existing(name);
            var o = new Outcome { NewDb = db.Name, OldDb = Db };
            Db = db.Name;
            return o;
        }

        static Catalog.Db Existing(string name, bool offlineToo = false)
        {
            Catalog.Db db = Catalog.Find(name);
            if (db == null) throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
            if (!offlineToo && (db.Status & Catalog.Offline) != 0) throw new SqlError(942, "Database '" + db.Name + "' cannot be opened because it is offline.", 14);
            return db;
        }

        Outcome Kill(short spid)
        {
            Session s;
            if (spid == Spid) throw new SqlError(6104, "Cannot use KILL to kill your own process.");
            if (!Program.Sessions.TryGetValue(spid, out s)) throw new SqlError(6106, "Process ID " + spid + " is not an active process ID.");
            s.Close();
            return new Outcome();
        }

        IEnumerable<Outcome> Statement(string stmt, Dictionary<string, object> args)
        {
            Match m;
            if ((m = Regex.Match(stmt, @"^CREATE\s+DATABASE\s+" + Id + @"(.*)$", I)).Success)
                return One(CreateDatabase(Name(m.Groups[1].Value), Regex.Matches(m.Groups[2].Value, @"FILENAME\s*=\s*" + Str, I)));
            if ((m = Regex.Match(stmt, @"^DROP\s+DATABASE\s+" + Id + "$", I)).Success)
            {
                Catalog.Db db = Catalog.Find(Name(m.Groups[1].Value));
                if (db == null) throw new SqlError(3701, "Cannot drop the database '" + Name(m.Groups[1].Value) + "', because it does not exist or you do not have permission.");
                if (db.Id <= 4) throw new SqlError(3708, "Cannot drop the database '" + db.Name + "' because it is a system database.");
                Catalog.Remove(db.Name);
                // Both files are deleted even when the database is offline, whereas SQL Server
                // leaves the disk files of an offline database in place when it drops it.
                File.Delete(db.File);
                File.Delete(db.Log);
                return One(new Outcome());
            }
            if ((m = Regex.Match(stmt, @"^ALTER\s+DATABASE\s+" + Id + @"\s+SET\s+(.*?)(\s+WITH\s+.*)?$", I)).Success)
                return One(Alter(Name(m.Groups[1].Value), Regex.Replace(m.Groups[2].Value.ToUpperInvariant(), @"\s+", " ")));
            // Every DBCC statement succeeds here without doing anything and returns no rows,
            // unlike SQL Server, which carries out the command.
            if (Regex.IsMatch(stmt, @"^DBCC\s", I)) return One(new Outcome());   // SHRINKDATABASE: nothing to shrink
            if ((m = Regex.Match(stmt, @"^BACKUP\s+DATABASE\s+" + Id + @"\s+TO\s+DISK\s*=\s*" + Str, I)).Success)
            {
                Catalog.Db db = Existing(Name(m.Groups[1].Value));
                // The backup is a plain copy of the SQLite file that overwrites any file already
                // at that path, whereas SQL Server writes a backup set and by default appends it
                // to an existing media file.
                Copy(db.File, FilePath(m.Groups[2].Value), "BACKUP");
                return One(new Outcome());
            }
            if ((m = Regex.Match(stmt, @"^RESTORE\s+DATABASE\s+" + Id + @"\s+FROM\s+DISK\s*=\s*" + Str, I)).Success)
                return One(Restore(Name(m.Groups[1].Value), FilePath(m.Groups[2].Value)));
            if ((m = Regex.Match(stmt, @"^EXEC(?:UTE)?\s+" + @"((?:" + Id + @"?\.){0,2}" + Id + @")(.*)$", I)).Success)
                return Exec(m.Groups[1].Value, ExecArgs(m.Groups[m.Groups.Count - 1].Value, args));
            return One(Sql(stmt, args));
        }

        static IEnumerable<Outcome> One(Outcome o) { yield return o; }

        Outcome CreateDatabase(string name, MatchCollection files)
        {
            if (Catalog.Find(name) != null) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
            string file = files.Count > 0 ? FilePath(files[0].Groups[1].Value) : Path.Combine(Catalog.Dir, name + ".mdf");
            string log = files.Count > 1 ? FilePath(files[1].Groups[1].Value) : Path.Combine(Catalog.Dir, name + "_log.ldf");
            foreach (string f in new[] { file, log })
            {
                if (File.Exists(f)) throw new SqlError(5170, "Cannot create file '" + f + "' because it already exists. Change the file path or the file name, and retry the operation.");
                if (!Directory.Exists(Path.GetDirectoryName(f))) throw new SqlError(5133, "Directory lookup for the file \"" + f + "\" failed with the operating system error 2(The system cannot find the file specified.).");
            }
            Catalog.Add(name, file, log);
            return new Outcome();
        }

        static Outcome Alter(string name, string option)
        {
            Catalog.Db db = Catalog.Find(name);
            if (db == null) throw new SqlError(5011, "User does not have permission to alter database '" + name + "', the database does not exist, or the database is not in a state that allows access checks.", 14);
            long s = db.Status;
            // An option not listed falls through with the status unchanged and no error, whereas
            // SQL Server applies every valid SET option and rejects an unknown one with a syntax
            // error.
            switch (option)
            {
                case "OFFLINE": s |= Catalog.Offline; break;
                case "ONLINE": s &= ~Catalog.Offline; break;
                case "SINGLE_USER": s |= Catalog.SingleUser; break;
                case "MULTI_USER": s &= ~Catalog.SingleUser; break;
                case "RECOVERY SIMPLE": s |= Catalog.TruncLog; break;
                case "RECOVERY FULL": s &= ~Catalog.TruncLog; break;
            }
            Catalog.SetStatus(db.Name, s);
            return new Outcome();
        }

        static void Copy(string from, string to, string what)
        {
            string device = what == "BACKUP" ? to : from;
            try { File.Copy(from, to, true); return; }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            throw new SqlError(3201, "Cannot open backup device '" + device + "'. Operating system error " + (Directory.Exists(Path.GetDirectoryName(device))
                ? "2(The system cannot find the file specified.)." : "3(The system cannot find the path specified.).") + " " + what + " DATABASE is terminating abnormally.");
        }

        /// <summary>RESTORE: the backup copied back over the database's file, or to a new database in the data folder.</summary>
        static Outcome Restore(string name, string backup)
        {
            Catalog.Db db = Catalog.Find(name);
            if (db == null)
            {
                // A database that does not exist yet is restored into the data folder under its
                // own name, whereas SQL Server by default recreates it at the file paths recorded
                // in the backup.
                string file = Path.Combine(Catalog.Dir, name + ".mdf");
                Copy(backup, file, "RESTORE");
                Catalog.Add(name, file, Path.Combine(Catalog.Dir, name + "_log.ldf"));
                return new Outcome();
            }
            Copy(backup, db.File, "RESTORE");
            Catalog.SetStatus(db.Name, db.Status & ~Catalog.Offline);
            return new Outcome();
        }

        /// <summary>EXEC's arguments: [@name =] N'text' | number | @variable | NULL, in order.</summary>
        static List<Param> ExecArgs(string text, Dictionary<string, object> vars)
        {
            var list = new List<Param>();
            foreach (Match a in Regex.Matches(text, @"\s*(?:(@\w+)\s*=\s*)?(" + Str + @"|[^,\s]+)\s*(?:,|$)", I))
            {
                string v = a.Groups[2].Value;
                object value = a.Groups[3].Success ? Text(a.Groups[3].Value) : v.StartsWith("@") ? vars?[v]
                    : v.Equals("NULL", StringComparison.OrdinalIgnoreCase) ? null : (object)decimal.Parse(v);
                list.Add(new Param { Name = a.Groups[1].Success ? a.Groups[1].Value : null, Value = value });
            }
            return list;
        }

        IEnumerable<Outcome> Exec(string proc, List<Param> given)
        {
            var outs = new List<Outcome>();
            Call(proc, given, outs);
            return outs;
        }

        /// <summary>Any other statement: on the current database's SQLite file, with TOP n as LIMIT n.</summary>
        Outcome Sql(string stmt, Dictionary<string, object> args)
        {
            string sql = Regex.Replace(stmt, @"\bN'", "'");
            sql = Regex.Replace(sql, @"\bsys\.(databases|database_files)\b", "sys_$1", I);
            // Removing master.dbo. makes the name resolve in the current database's file rather
            // than in master, unlike SQL Server; master's catalog is reached only through the temp
            // views OpenDb defines.
            sql = Regex.Replace(sql, @"\bmaster\.dbo\.", "", I);
            sql = Regex.Replace(sql, @"\bmsdb\.dbo\.", "msdb.", I);
            bool parameters = Regex.IsMatch(sql, @"\bINFORMATION_SCHEMA\.PARAMETERS\b", I);
            sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.PARAMETERS\b", "information_schema_parameters", I);
            sql = Regex.Replace(sql, @"(\[dbo\]|\bdbo)\.", "", I);
            Match top = Regex.Match(sql, @"^SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?\s", I);
            // Only a TOP at the very start of the statement becomes LIMIT; a TOP in a subquery, an
            // UPDATE or a DELETE is passed on unchanged to SQLite, where SQL Server accepts it.
            if (top.Success) sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            using (var c = Catalog.OpenDb(Existing(Db)))
            using (var cmd = c.CreateCommand())
            {
                if (parameters)
                {
                    Catalog.Exec(c, "CREATE TEMP TABLE information_schema_parameters (SPECIFIC_NAME TEXT COLLATE NOCASE, ORDINAL_POSITION INTEGER, PARAMETER_MODE TEXT, " +
                        "IS_RESULT TEXT, PARAMETER_NAME TEXT, DATA_TYPE TEXT, CHARACTER_MAXIMUM_LENGTH INTEGER, NUMERIC_PRECISION INTEGER, DATETIME_PRECISION INTEGER)");
                    foreach (object[] row in Parameters()) Catalog.Exec(c, "INSERT INTO information_schema_parameters VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)", row);
                }
                cmd.CommandText = sql;
                if (args != null)
                    foreach (var a in args) if (sql.IndexOf(a.Key, StringComparison.OrdinalIgnoreCase) >= 0) cmd.Parameters.AddWithValue(a.Key, a.Value);
                using (var r = cmd.ExecuteReader())
                {
                    if (r.FieldCount == 0)
                        return new Outcome { Count = Regex.IsMatch(sql, @"^(INSERT|UPDATE|DELETE)\b", I) ? r.RecordsAffected : -1 };
                    var t = new Table { Names = new string[r.FieldCount], Types = new Type[r.FieldCount] };
                    for (int i = 0; i < r.FieldCount; i++) t.Names[i] = r.GetName(i);
                    while (r.Read())
                    {
                        var row = new object[r.FieldCount];
                        for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
                        t.Rows.Add(row);
                    }
                    for (int i = 0; i < t.Names.Length; i++) t.Types[i] = ColumnType(t, i, r.GetFieldType(i));
                    return new Outcome { Table = t };
                }
            }
        }

        /// <summary>A column's type from its values (SQLite types by value): one type, else numbers as float, else text.</summary>
        static Type ColumnType(Table t, int i, Type declared)
        {
            // A column's type comes from the values it returned, so a column holding both integers
            // and text comes back as text, unlike SQL Server, whose result columns keep their
            // declared types.
            var types = t.Rows.Where(r => r[i] != null).Select(r => r[i].GetType()).Distinct().ToList();
            Type type = types.Count == 1 ? types[0] : types.Count == 0 ? declared : types.All(IsNumber) ? typeof(double) : typeof(string);
            if (type == typeof(float) || type == typeof(decimal)) type = typeof(double);
            else if (type == typeof(Guid) || type == typeof(object) || type == null) type = typeof(string);
            foreach (var r in t.Rows) if (r[i] != null) r[i] = type == typeof(string) ? Convert.ToString(r[i]) : Convert.ChangeType(r[i], type);
            return type;
        }

        static bool IsNumber(Type t) => t == typeof(long) || t == typeof(int) || t == typeof(short) || t == typeof(byte) || t == typeof(double) || t == typeof(float) || t == typeof(decimal);
    }
}

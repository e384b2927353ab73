// Stand-in for SQL Server: the stored procedures it serves, called by EXEC in a batch or as RPC requests
// (parameters in and out, result sets, return status), and the system procedures 007 calls (sp_who,
// sp_attach_db, sp_detach_db).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SqlServerStandIn
{
    public partial class Session
    {
        delegate int Body(Session s, Dictionary<string, Param> p, List<Outcome> outs);

        class Proc
        {
            public string[] Params;   // "@name type [OUT] [= default]"
            public Body Body;
        }

        static readonly Dictionary<string, Proc> Procs = new Dictionary<string, Proc>(StringComparer.OrdinalIgnoreCase)
        {
            ["sp_who"] = new Proc { Params = new[] { "@loginame nvarchar(128) = NULL" }, Body = (s, p, outs) => { outs.Add(new Outcome { Table = Who(s) }); return 0; } },
            ["sp_attach_db"] = new Proc
            {
                Params = new[] { "@dbname nvarchar(128)", "@filename1 nvarchar(260)", "@filename2 nvarchar(260) = NULL" },
                Body = (s, p, outs) =>
                {
                    string name = (string)p["@dbname"].Value, file = ((string)p["@filename1"].Value).Replace('\\', '/');
                    if (Catalog.Find(name) != null) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                    if (!File.Exists(file)) throw new SqlError(5120, "Unable to open the physical file \"" + file + "\". Operating system error 2: \"2(The system cannot find the file specified.)\".");
                    // the log is rebuilt beside the data file where none is named
                    Catalog.Add(name, file, ((string)p["@filename2"].Value)?.Replace('\\', '/') ?? Path.Combine(Path.GetDirectoryName(file), name + "_log.ldf"));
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
                    Catalog.Remove(db.Name);
                    return 0;
                }
            },
        };

        /// <summary>sp_who: the stand-in's own connections.</summary>
        static Table Who(Session me)
        {
            var t = new Table
            {
                Names = new[] { "spid", "ecid", "status", "loginame", "hostname", "blk", "dbname", "cmd", "request_id" },
                Types = new[] { typeof(short), typeof(short), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(int) }
            };
            foreach (Session s in Program.Sessions.Values.OrderBy(x => x.Spid))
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

// Stand-in for SQL Server: the TDS 7.4 wire format as the SqlClient of Mono (CoreFX's managed one) reads and writes
// it: packets, the tokens of a reply (login acknowledgement, environment changes, result sets, row counts, errors,
// return status and output values) and the parameter values of an RPC request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// Defines the values passed between the session code and the wire: errors, result tables and
    /// RPC parameters. A reader decodes request fields and RPC parameters, and a writer builds
    /// reply tokens into one buffer and then cuts it into packets.
    /// </summary>
    public class SqlError : Exception
    {
        public int Number, Class;
        public SqlError(int number, string message, int cls = 16) : base(message) { Number = number; Class = cls; }
    }

    public class Table
    {
        public string[] Names;
        public Type[] Types;
        public List<object[]> Rows = new List<object[]>();
    }

    public class Param
    {
        public string Name;
        public bool Output;
        public Type Type;
        public object Value;
    }

    /// <summary>Reads the values of a request (little-endian, strings in UTF-16).</summary>
    public class TdsReader
    {
        readonly byte[] b;
        public int Pos;
        public TdsReader(byte[] data, int pos = 0) { b = data; Pos = pos; }
        public bool More => Pos < b.Length;
        public byte U8() => b[Pos++];
        public ushort U16() { Pos += 2; return BitConverter.ToUInt16(b, Pos - 2); }
        public int I32() { Pos += 4; return BitConverter.ToInt32(b, Pos - 4); }
        public byte[] Bytes(int n) { var r = new byte[n]; Array.Copy(b, Pos, r, 0, n); Pos += n; return r; }
        public string Chars(int n) => Encoding.Unicode.GetString(Bytes(n * 2));
        public string Rest() => Encoding.Unicode.GetString(Bytes(b.Length - Pos));

        /// <summary>Skips ALL_HEADERS (transaction descriptor etc.) ahead of a batch or RPC.</summary>
        public void SkipAllHeaders() { int total = BitConverter.ToInt32(b, Pos); Pos += total; }

        /// <summary>One RPC parameter: name, status, TYPE_INFO and value.</summary>
        public Param Parameter()
        {
            var p = new Param { Name = Chars(U8()) };
            p.Output = (U8() & 1) != 0;
            byte type = U8();
            int len;
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F:   // INTN, BITN, FLTN, DATETIMN
                    int size = U8(); len = U8();
                    byte[] v = Bytes(len);
                    p.Type = type == 0x68 ? typeof(bool) : type == 0x6D ? typeof(double) : type == 0x6F ? typeof(DateTime)
                        : size == 1 ? typeof(byte) : size == 2 ? typeof(short) : size == 4 ? typeof(int) : typeof(long);
                    if (len == 0) return p;
                    if (type == 0x68) p.Value = v[0] != 0;
                    else if (type == 0x6D) p.Value = len == 4 ? BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
                    else if (type == 0x6F) p.Value = len == 4 ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(BitConverter.ToUInt32(v, 4) * 10 / 3.0);
                    else p.Value = len == 1 ? v[0] : len == 2 ? BitConverter.ToInt16(v, 0) : len == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                    return p;
                case 0xE7: case 0xA7: case 0xA5: case 0xEF: case 0xAF: case 0xAD:   // (N)VARCHAR, VARBINARY, (N)CHAR, BINARY
                    int max = U16();
                    if (type != 0xA5 && type != 0xAD) Bytes(5);   // collation
                    p.Type = type == 0xA5 || type == 0xAD ? typeof(byte[]) : typeof(string);
                    byte[] data;
                    if (max == 0xFFFF)   // PLP (MAX): total length, then chunks up to a zero-length one
                    {
                        long total = BitConverter.ToInt64(b, Pos); Pos += 8;
                        if (total == -1) return p;
                        var ms = new MemoryStream();
                        for (int n; (n = I32()) > 0;) ms.Write(Bytes(n), 0, n);
                        data = ms.ToArray();
                    }
                    else
                    {
                        len = U16();
                        if (len == 0xFFFF) return p;
                        data = Bytes(len);
                    }
                    // Narrow VARCHAR and CHAR bytes are decoded as UTF-8 here, whereas SQL Server
                    // reads them in the code page of the parameter's collation.
                    p.Value = type == 0xA5 || type == 0xAD ? data : (object)(type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.UTF8).GetString(data);
                    return p;
                default:
                    // Types outside this list, such as decimal or uniqueidentifier, are refused,
                    // although SQL Server accepts them.
                    throw new SqlError(8016, "The stand-in does not take parameter type 0x" + type.ToString("X2") + " (" + p.Name + ").");
            }
        }
    }

    /// <summary>Builds the tokens of one reply; Packets() cuts it into TDS packets of the negotiated size.</summary>
    public class TdsWriter
    {
        public const ushort More = 1, Error = 2, Count = 0x10, Attention = 0x20;
        readonly MemoryStream ms = new MemoryStream();
        readonly BinaryWriter w;
        /// <summary>SQL_Latin1_General_CP1_CI_AS, the collation of every string.</summary>
        static readonly byte[] Latin1 = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public TdsWriter() { w = new BinaryWriter(ms, Encoding.Unicode); }

        /// <summary>A reply that is not made of tokens (PRELOGIN's).</summary>
        public void Raw(byte[] payload) { w.Write(payload); }

        void BVarChar(string s) { s = s ?? ""; w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
        void USVarChar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3); w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            w.Write(type); BVarChar(newValue); BVarChar(oldValue);
        }

        /// <summary>Collation SQL_Latin1_General_CP1_CI_AS, which SqlClient sends back with every string parameter.</summary>
        public void Collation()
        {
            w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7);
            w.Write((byte)5); w.Write(Latin1); w.Write((byte)0);
        }

        public void LoginAck()
        {
            const string prog = "Microsoft SQL Server";
            w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + 2 * prog.Length + 4));
            w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });   // TDS 7.4
            BVarChar(prog); w.Write(new byte[] { 11, 0, 0x0B, 0xB8 });   // 11.0.3000
        }

        /// <summary>An ERROR token (no procedure name, line 1).</summary>
        public void Message(SqlError e)
        {
            string msg = e.Message;
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + 2 * msg.Length + 1 + 2 * Program.Name.Length + 1 + 4));
            // The state is always 1 and the line is always 1, whereas SQL Server reports the
            // actual state and line of the failing statement.
            w.Write(e.Number); w.Write((byte)1); w.Write((byte)e.Class);
            USVarChar(msg); BVarChar(Program.Name); BVarChar(""); w.Write(1);
        }

        public void Done(ushort status, long count = 0, byte kind = 0xFD, ushort cmd = 0)
        {
            w.Write(kind); w.Write(status); w.Write(cmd); w.Write(count);
        }

        public void ReturnStatus(int value) { w.Write((byte)0x79); w.Write(value); }

        public void ReturnValue(ushort ordinal, Param p)
        {
            w.Write((byte)0xAC); w.Write(ordinal); BVarChar(p.Name); w.Write((byte)1);
            w.Write(0); w.Write((ushort)1);
            TypeInfo(p.Type, p.Value); Value(p.Type, p.Value);
        }

        public void Result(Table t)
        {
            w.Write((byte)0x81); w.Write((ushort)t.Names.Length);
            for (int i = 0; i < t.Names.Length; i++)
            {
                w.Write(0); w.Write((ushort)1);   // user type, flags: nullable
                object longest = null;
                foreach (var r in t.Rows) if (Size(r[i]) > Size(longest)) longest = r[i];
                TypeInfo(t.Types[i], longest);
                BVarChar(t.Names[i]);
            }
            foreach (var r in t.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < r.Length; i++) Value(t.Types[i], r[i]);
            }
        }

        static int Size(object v) => v is string s ? 2 * s.Length : v is byte[] a ? a.Length : 0;

        static byte FixedSize(Type t) =>
            t == typeof(bool) || t == typeof(byte) ? (byte)1 : t == typeof(short) ? (byte)2 : t == typeof(int) ? (byte)4 : (byte)8;

        static bool Plp(Type t, object v) => (t == typeof(string) || t == typeof(byte[])) && Size(v) > 8000;

        void TypeInfo(Type t, object sample)
        {
            if (t == typeof(string) || t == typeof(byte[]))
            {
                // Every string column and output value is described as NVARCHAR with this one
                // collation, whatever type it was declared with; SQL Server describes each with
                // its own type and collation.
                w.Write((byte)(t == typeof(string) ? 0xE7 : 0xA5));
                w.Write((ushort)(Plp(t, sample) ? 0xFFFF : 8000));
                if (t == typeof(string)) w.Write(Latin1);
                return;
            }
            w.Write((byte)(t == typeof(bool) ? 0x68 : t == typeof(double) ? 0x6D : t == typeof(DateTime) ? 0x6F : 0x26));
            w.Write(FixedSize(t));
        }

        void Value(Type t, object v)
        {
            if (t == typeof(string) || t == typeof(byte[]))
            {
                byte[] data = v == null ? null : v as byte[] ?? Encoding.Unicode.GetBytes(v.ToString());
                if (data != null && data.Length > 8000)
                {
                    w.Write((long)data.Length); w.Write(data.Length); w.Write(data); w.Write(0);
                }
                else if (data == null) w.Write((ushort)0xFFFF);
                else { w.Write((ushort)data.Length); w.Write(data); }
                return;
            }
            if (v == null) { w.Write((byte)0); return; }
            w.Write(FixedSize(t));
            if (t == typeof(bool)) w.Write((byte)((bool)v ? 1 : 0));
            else if (t == typeof(byte)) w.Write((byte)v);
            else if (t == typeof(short)) w.Write((short)v);
            else if (t == typeof(int)) w.Write((int)v);
            else if (t == typeof(long)) w.Write((long)v);
            else if (t == typeof(double)) w.Write((double)v);
            else
            {
                var d = (DateTime)v;
                w.Write((int)(d.Date - new DateTime(1900, 1, 1)).TotalDays);
                w.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3));
            }
        }

        /// <summary>The reply as TDS packets (type 4, tabular result), the last one marked end of message.</summary>
        public IEnumerable<byte[]> Packets(int packetSize)
        {
            byte[] all = ms.ToArray();
            int chunk = packetSize - 8, packetId = 1;
            for (int off = 0; off < all.Length || off == 0; off += chunk)
            {
                int n = Math.Min(chunk, all.Length - off);
                var p = new byte[8 + n];
                p[0] = 4; p[1] = (byte)(off + n >= all.Length ? 1 : 0);
                p[2] = (byte)((8 + n) >> 8); p[3] = (byte)(8 + n); p[6] = (byte)packetId++;
                Array.Copy(all, off, p, 8, n);
                yield return p;
                if (n == 0) break;
            }
        }
    }
}

// Stand-in for SQL Server: the TDS wire format ([MS-TDS], TDS 7.3) that Mono's System.Data.SqlClient speaks:
// packets, the PRELOGIN and LOGIN7 messages, RPC parameters and the response tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace LormeVexServer.Stubs.SqlServer
{
    /// <summary>Packet types of the TDS header.</summary>
    internal static class PacketType
    {
        public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, TransactionManager = 14, Login7 = 16, Sspi = 17, PreLogin = 18;
    }

    /// <summary>A request: its packet type, the status of its first packet and the joined payload.</summary>
    internal class TdsMessage
    {
        public byte Type;
        public byte Status;
        public byte[] Payload;
    }

    /// <summary>Reads and writes TDS packets (8-byte header, big-endian length) on a stream.</summary>
    internal class TdsStream
    {
        private readonly Stream _stream;
        public int PacketSize = 4096;

        public TdsStream(Stream stream)
        {
            _stream = stream;
        }

        /// <summary>Reads packets up to the one marked end-of-message; null at the end of the stream.</summary>
        public TdsMessage Read()
        {
            MemoryStream payload = new MemoryStream();
            byte[] header = new byte[8];
            TdsMessage message = null;
            while (true)
            {
                if (!ReadExactly(header, 8))
                    return null;
                int length = (header[2] << 8) | header[3];
                if (length < 8)
                    throw new IOException("Bad TDS packet length " + length);
                byte[] body = new byte[length - 8];
                if (!ReadExactly(body, body.Length))
                    return null;
                if (message == null)
                    message = new TdsMessage { Type = header[0], Status = header[1] };
                payload.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0)
                    break;
            }
            message.Payload = payload.ToArray();
            return message;
        }

        private bool ReadExactly(byte[] buffer, int count)
        {
            int done = 0;
            while (done < count)
            {
                int n = _stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }

        /// <summary>Sends a message cut into packets of the negotiated size.</summary>
        public void Write(byte type, byte[] data)
        {
            int max = PacketSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(max, data.Length - offset);
                bool last = offset + chunk >= data.Length;
                byte[] packet = new byte[chunk + 8];
                packet[0] = type;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((chunk + 8) >> 8);
                packet[3] = (byte)(chunk + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, chunk);
                _stream.Write(packet, 0, packet.Length);
                offset += chunk;
            } while (offset < data.Length);
            _stream.Flush();
        }
    }

    /// <summary>Little-endian reader over a request payload.</summary>
    internal class TdsReader
    {
        public readonly byte[] Data;
        public int Pos;

        public TdsReader(byte[] data, int pos)
        {
            Data = data;
            Pos = pos;
        }

        public bool AtEnd { get { return Pos >= Data.Length; } }
        public byte Byte() { return Data[Pos++]; }
        public ushort UShort() { ushort v = BitConverter.ToUInt16(Data, Pos); Pos += 2; return v; }
        public int Int() { int v = BitConverter.ToInt32(Data, Pos); Pos += 4; return v; }
        public uint UInt() { uint v = BitConverter.ToUInt32(Data, Pos); Pos += 4; return v; }
        public long Long() { long v = BitConverter.ToInt64(Data, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { byte[] b = new byte[n]; Buffer.BlockCopy(Data, Pos, b, 0, n); Pos += n; return b; }
        public string Ucs2(int chars) { string s = Encoding.Unicode.GetString(Data, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarchar() { return Ucs2(Byte()); }

        /// <summary>Skips ALL_HEADERS (TDS 7.2+), which start SQL_BATCH, RPC and transaction manager requests.</summary>
        public void SkipAllHeaders()
        {
            if (Data.Length - Pos < 4)
                return;
            int total = BitConverter.ToInt32(Data, Pos);
            if (total >= 4 && total <= Data.Length - Pos)
                Pos += total;
        }

        /// <summary>Reads PLP (partially length-prefixed) data: total length, chunks, a zero terminator.</summary>
        public byte[] Plp()
        {
            ulong total = (ulong)Long();
            if (total == 0xFFFFFFFFFFFFFFFF)
                return null;
            MemoryStream ms = new MemoryStream();
            while (true)
            {
                int chunk = Int();
                if (chunk == 0)
                    break;
                ms.Write(Data, Pos, chunk);
                Pos += chunk;
            }
            return ms.ToArray();
        }
    }

    /// <summary>The fields of LOGIN7 the stand-in uses.</summary>
    internal class Login7
    {
        public uint TdsVersion;
        public int PacketSize;
        public bool IntegratedSecurity;
        public string HostName, UserName, Password, AppName, ServerName, Database;

        public static Login7 Parse(byte[] p)
        {
            TdsReader r = new TdsReader(p, 0);
            Login7 l = new Login7();
            r.Pos = 4;
            l.TdsVersion = r.UInt();
            l.PacketSize = r.Int();
            l.IntegratedSecurity = (p[25] & 0x80) != 0;
            l.HostName = Field(p, 36, false);
            l.UserName = Field(p, 40, false);
            l.Password = Field(p, 44, true);
            l.AppName = Field(p, 48, false);
            l.ServerName = Field(p, 52, false);
            l.Database = Field(p, 68, false);
            return l;
        }

        /// <summary>An offset/length pair of the LOGIN7 fixed part pointing at UCS-2 text.</summary>
        private static string Field(byte[] p, int at, bool password)
        {
            int offset = BitConverter.ToUInt16(p, at);
            int chars = BitConverter.ToUInt16(p, at + 2);
            if (chars == 0 || offset + chars * 2 > p.Length)
                return string.Empty;
            byte[] b = new byte[chars * 2];
            Buffer.BlockCopy(p, offset, b, 0, b.Length);
            if (password)
            {
                // The protocol's password encoding: each byte had its nibbles swapped and was XORed
                // with 0xA5; undo it in the reverse order.
                for (int i = 0; i < b.Length; i++)
                {
                    int x = b[i] ^ 0xA5;
                    b[i] = (byte)(((x & 0x0F) << 4) | (x >> 4));
                }
            }
            return Encoding.Unicode.GetString(b);
        }
    }

    /// <summary>An RPC parameter: its name, whether it is an output parameter, and its value as a CLR value.</summary>
    internal class RpcParam
    {
        public string Name;
        public bool Output;
        public byte TdsType;
        public object Value;     // DBNull.Value for NULL
        public string DateKind;  // "date", "time", "datetimeoffset" when the TDS type says so
    }

    /// <summary>Reads TYPE_INFO and the value of RPC parameters.</summary>
    internal static class TdsValues
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        public static RpcParam ReadParam(TdsReader r)
        {
            RpcParam p = new RpcParam();
            p.Name = r.BVarchar();
            byte status = r.Byte();
            p.Output = (status & 0x01) != 0;
            byte t = r.Byte();
            p.TdsType = t;
            p.Value = ReadTypedValue(r, t, p);
            return p;
        }

        private static object ReadTypedValue(TdsReader r, byte t, RpcParam p)
        {
            switch (t)
            {
                // Fixed-length types.
                case 0x1F: return DBNull.Value;
                case 0x30: return (short)r.Byte();
                case 0x32: return r.Byte() != 0;
                case 0x34: return (short)r.UShort();
                case 0x38: return r.Int();
                case 0x7F: return r.Long();
                case 0x3B: { float f = BitConverter.ToSingle(r.Data, r.Pos); r.Pos += 4; return f; }
                case 0x3E: { double d = BitConverter.ToDouble(r.Data, r.Pos); r.Pos += 8; return d; }
                case 0x3D: return DateTimeValue(r, 8);
                case 0x3A: return DateTimeValue(r, 4);
                case 0x3C: return MoneyValue(r, 8);
                case 0x7A: return MoneyValue(r, 4);
                // Types with a one-byte length.
                case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                {
                    r.Byte(); // maximum length
                    int len = r.Byte();
                    if (len == 0) return DBNull.Value;
                    switch (t)
                    {
                        case 0x24: return new Guid(r.Bytes(16));
                        case 0x26: return len == 1 ? (object)(short)r.Byte() : len == 2 ? (object)(short)r.UShort() : len == 4 ? (object)r.Int() : r.Long();
                        case 0x68: return r.Byte() != 0;
                        case 0x6D: return ReadTypedValue(r, len == 4 ? (byte)0x3B : (byte)0x3E, p);
                        case 0x6E: return MoneyValue(r, len);
                        default: return DateTimeValue(r, len);
                    }
                }
                case 0x6A: case 0x6C:
                {
                    r.Byte(); r.Byte(); // maximum length, precision
                    int scale = r.Byte();
                    int len = r.Byte();
                    if (len == 0) return DBNull.Value;
                    bool positive = r.Byte() == 1;
                    byte[] mag = r.Bytes(len - 1);
                    byte[] unsigned = new byte[mag.Length + 1];
                    Buffer.BlockCopy(mag, 0, unsigned, 0, mag.Length);
                    decimal d = (decimal)new BigInteger(unsigned) / (decimal)BigInteger.Pow(10, scale);
                    return positive ? d : -d;
                }
                case 0x28:
                {
                    int len = r.Byte();
                    p.DateKind = "date";
                    if (len == 0) return DBNull.Value;
                    return new DateTime(1, 1, 1).AddDays(Int24(r));
                }
                case 0x29: case 0x2A: case 0x2B:
                {
                    int scale = r.Byte();
                    int len = r.Byte();
                    p.DateKind = t == 0x29 ? "time" : t == 0x2B ? "datetimeoffset" : null;
                    if (len == 0) return DBNull.Value;
                    int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                    byte[] tb = r.Bytes(timeLen);
                    long units = 0;
                    for (int i = timeLen - 1; i >= 0; i--) units = (units << 8) | tb[i];
                    TimeSpan time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                    if (t == 0x29) return time;
                    DateTime dt = new DateTime(1, 1, 1).AddDays(Int24(r)).Add(time);
                    if (t == 0x2A) return dt;
                    short offset = (short)r.UShort();
                    return new DateTimeOffset(dt.AddMinutes(offset).Ticks, TimeSpan.FromMinutes(offset));
                }
                // Types with a two-byte maximum length; 0xFFFF means a (max) type sent as PLP.
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                {
                    int max = r.UShort();
                    bool text = t == 0xA7 || t == 0xAF || t == 0xE7 || t == 0xEF;
                    if (text) r.Bytes(5); // collation
                    byte[] b;
                    if (max == 0xFFFF)
                        b = r.Plp();
                    else
                    {
                        int len = r.UShort();
                        b = len == 0xFFFF ? null : r.Bytes(len);
                    }
                    if (b == null) return DBNull.Value;
                    if (!text) return b;
                    return (t == 0xE7 || t == 0xEF) ? Encoding.Unicode.GetString(b) : Latin1(b);
                }
                // text, ntext, image: four-byte lengths.
                case 0x22: case 0x23: case 0x63:
                {
                    r.Int();
                    if (t != 0x22) r.Bytes(5);
                    int len = r.Int();
                    if (len == -1) return DBNull.Value;
                    byte[] b = r.Bytes(len);
                    if (t == 0x22) return b;
                    return t == 0x63 ? Encoding.Unicode.GetString(b) : Latin1(b);
                }
                case 0xF1: // xml
                {
                    if (r.Byte() != 0)
                    {
                        r.BVarchar(); r.BVarchar(); r.Ucs2(r.UShort());
                    }
                    byte[] b = r.Plp();
                    if (b == null) return DBNull.Value;
                    return Encoding.Unicode.GetString(b);
                }
                default:
                    // SQL Server also accepts parameter types this stub rejects with this error,
                    // such as sql_variant and table-valued parameters.
                    throw new SqlError(8016, 16, string.Format("The stand-in does not support parameters of TDS type 0x{0:X2}.", t));
            }
        }

        /// <summary>varchar/text parameters: the stand-in's collation is Latin-1 (code points 0-255).</summary>
        private static string Latin1(byte[] b)
        {
            char[] c = new char[b.Length];
            // Each byte becomes the char with the same code point. The code page of
            // SQL_Latin1_General_CP1_CI_AS is Windows-1252, which maps bytes 0x80 to 0x9F to other
            // characters (0x80 is the euro sign there). So the text SQL Server would decode
            // differs from this stub's in that range.
            for (int i = 0; i < b.Length; i++) c[i] = (char)b[i];
            return new string(c);
        }

        private static int Int24(TdsReader r)
        {
            byte[] b = r.Bytes(3);
            return b[0] | (b[1] << 8) | (b[2] << 16);
        }

        private static object DateTimeValue(TdsReader r, int len)
        {
            if (len == 4)
            {
                int days = r.UShort();
                int minutes = r.UShort();
                return Base1900.AddDays(days).AddMinutes(minutes);
            }
            int d = r.Int();
            uint ticks = r.UInt();
            return Base1900.AddDays(d).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private static object MoneyValue(TdsReader r, int len)
        {
            if (len == 4)
                return r.Int() / 10000m;
            long hi = r.Int();
            long lo = r.UInt();
            return ((hi << 32) | lo) / 10000m;
        }
    }

    /// <summary>A result column: its name and how it is sent.</summary>
    internal class TdsColumn
    {
        public string Name;
        public byte Type;       // TDS type
        public int Length;      // INTN/FLTN length, or maximum byte length (0xFFFF = max)
        public byte Scale;      // DECIMALN and TIMEN
    }

    /// <summary>Builds the response: the tokens SqlClient reads, in one buffer sent at the end of a request.</summary>
    internal class TokenWriter
    {
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);

        private MemoryStream _ms = new MemoryStream();
        public string ServerName = "";

        public byte[] ToArray() { return _ms.ToArray(); }
        public long Length { get { return _ms.Length; } }
        public void Clear() { _ms = new MemoryStream(); }

        public void Byte(int b) { _ms.WriteByte((byte)b); }
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void Int(int v) { _ms.Write(BitConverter.GetBytes(v), 0, 4); }
        public void Long(long v) { _ms.Write(BitConverter.GetBytes(v), 0, 8); }
        public void Bytes(byte[] b) { _ms.Write(b, 0, b.Length); }
        public void Ucs2(string s) { Bytes(Encoding.Unicode.GetBytes(s)); }
        public void BVarchar(string s) { s = s ?? ""; if (s.Length > 255) s = s.Substring(0, 255); Byte(s.Length); Ucs2(s); }
        public void USVarchar(string s) { s = s ?? ""; if (s.Length > 32000) s = s.Substring(0, 32000); UShort(s.Length); Ucs2(s); }

        /// <summary>Writes a token whose body starts with a two-byte length.</summary>
        private void Sized(byte token, Action<TokenWriter> body)
        {
            TokenWriter inner = new TokenWriter();
            body(inner);
            byte[] b = inner.ToArray();
            Byte(token);
            UShort(b.Length);
            Bytes(b);
        }

        public void Message(bool error, int number, int cls, int state, string text, int line)
        {
            Sized(error ? (byte)0xAA : (byte)0xAB, w =>
            {
                w.Int(number);
                w.Byte(state);
                w.Byte(cls);
                w.USVarchar(text);
                w.BVarchar(ServerName);
                // The procedure name is always empty here. SQL Server fills it with the name of
                // the stored procedure when the message comes from inside one.
                w.BVarchar("");
                w.Int(line);
            });
        }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Sized(0xE3, w => { w.Byte(type); w.BVarchar(newValue); w.BVarchar(oldValue); });
        }

        public void EnvChangeBytes(int type, byte[] newValue, byte[] oldValue)
        {
            Sized(0xE3, w =>
            {
                w.Byte(type);
                w.Byte(newValue.Length); w.Bytes(newValue);
                w.Byte(oldValue.Length); w.Bytes(oldValue);
            });
        }

        /// <summary>LOGINACK: TDS 7.3B and server version 10.50.1600 (SQL Server 2008 R2).</summary>
        public void LoginAck()
        {
            Sized(0xAD, w =>
            {
                w.Byte(1);
                // This TDS version is sent whatever version the client asked for in LOGIN7. SQL
                // Server answers with the version it agrees on with the client.
                w.Bytes(new byte[] { 0x73, 0x0B, 0x00, 0x03 });
                w.BVarchar("Microsoft SQL Server");
                w.Bytes(new byte[] { 10, 50, 1600 >> 8, 1600 & 0xFF });
            });
        }

        public void Done(byte token, int status, int curCmd, long count)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(count);
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int(value);
        }

        public void ColMetadata(IList<TdsColumn> cols)
        {
            Byte(0x81);
            UShort(cols.Count);
            foreach (TdsColumn c in cols)
            {
                Int(0);        // user type
                // Every column is flagged nullable with user type 0. SQL Server reports each
                // column's own nullability from its definition.
                UShort(0x0001 | 0x0008); // nullable, updateability unknown
                TypeInfo(c);
                BVarchar(c.Name);
            }
        }

        private void TypeInfo(TdsColumn c)
        {
            Byte(c.Type);
            switch (c.Type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
                    Byte(c.Length);
                    break;
                case 0x6A:
                    // Length 17 and precision 38 are sent for every decimal column. SQL Server
                    // sends the column's declared precision, and a length of 5, 9, 13 or 17 bytes
                    // that follows from it.
                    Byte(17); Byte(38); Byte(c.Scale);
                    break;
                case 0x28:
                    break;
                case 0x29:
                    Byte(c.Scale);
                    break;
                case 0xE7:
                    UShort(c.Length); Bytes(Collation);
                    break;
                case 0xA5:
                    UShort(c.Length);
                    break;
            }
        }

        public void Row(IList<TdsColumn> cols, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < cols.Count; i++)
                Value(cols[i], values[i]);
        }

        public void ReturnValue(int ordinal, string name, TdsColumn c, object value)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarchar(name);
            Byte(0x01);
            Int(0);
            UShort(0x0001);
            TypeInfo(c);
            Value(c, value);
        }

        private void Value(TdsColumn c, object v)
        {
            bool isNull = v == null || v is DBNull;
            switch (c.Type)
            {
                case 0x26:
                    if (isNull) { Byte(0); break; }
                    Byte(c.Length);
                    long l = Convert.ToInt64(v);
                    if (c.Length == 2) UShort((int)l);
                    else if (c.Length == 4) Int((int)l);
                    else Long(l);
                    break;
                case 0x68:
                    if (isNull) { Byte(0); break; }
                    Byte(1); Byte(Convert.ToBoolean(v) ? 1 : 0);
                    break;
                case 0x6D:
                    if (isNull) { Byte(0); break; }
                    Byte(c.Length);
                    if (c.Length == 4) Bytes(BitConverter.GetBytes(Convert.ToSingle(v)));
                    else Bytes(BitConverter.GetBytes(Convert.ToDouble(v)));
                    break;
                case 0x24:
                    if (isNull) { Byte(0); break; }
                    Byte(16); Bytes(((Guid)v).ToByteArray());
                    break;
                case 0x6F:
                    if (isNull) { Byte(0); break; }
                    // A DateTimeOffset is sent as datetime, and its offset is dropped. SQL Server
                    // sends a datetimeoffset column as type 0x2B, keeping the offset.
                    DateTime dt = v is DateTimeOffset ? ((DateTimeOffset)v).DateTime : (DateTime)v;
                    if (dt.Year < 1753)
                        throw new SqlError(242, 16, "The conversion of a datetime2 data type to a datetime data type resulted in an out-of-range value.");
                    int days = (int)(dt.Date - Base1900).TotalDays;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / 10000.0 * 0.3);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    Byte(8); Int(days); Int((int)ticks);
                    break;
                case 0x28:
                    if (isNull) { Byte(0); break; }
                    int d = (int)(((DateTime)v).Date - new DateTime(1, 1, 1)).TotalDays;
                    Byte(3); Byte(d); Byte(d >> 8); Byte(d >> 16);
                    break;
                case 0x29:
                    if (isNull) { Byte(0); break; }
                    long t = ((TimeSpan)v).Ticks;
                    Byte(5); for (int i = 0; i < 5; i++) Byte((int)(t >> (8 * i)));
                    break;
                case 0x6A:
                    if (isNull) { Byte(0); break; }
                    decimal m = Convert.ToDecimal(v);
                    BigInteger unscaled = Unscaled(m, c.Scale);
                    Byte(17); Byte(unscaled.Sign < 0 ? 0 : 1);
                    byte[] mag = BigInteger.Abs(unscaled).ToByteArray();
                    byte[] sixteen = new byte[16];
                    Buffer.BlockCopy(mag, 0, sixteen, 0, Math.Min(16, mag.Length));
                    Bytes(sixteen);
                    break;
                case 0xE7:
                case 0xA5:
                    byte[] b = isNull ? null : c.Type == 0xA5 ? (byte[])v : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    if (c.Length == 0xFFFF)
                    {
                        if (b == null) { Long(-1); break; }
                        Long(b.Length);
                        if (b.Length > 0) { Int(b.Length); Bytes(b); }
                        Int(0);
                    }
                    else
                    {
                        if (b == null) { UShort(0xFFFF); break; }
                        UShort(b.Length); Bytes(b);
                    }
                    break;
            }
        }

        public static int ScaleOf(decimal d)
        {
            return (decimal.GetBits(d)[3] >> 16) & 0xFF;
        }

        private static BigInteger Unscaled(decimal d, int scale)
        {
            int[] bits = decimal.GetBits(d);
            BigInteger mant = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            int own = ScaleOf(d);
            if (own < scale) mant *= BigInteger.Pow(10, scale - own);
            else if (own > scale) mant /= BigInteger.Pow(10, own - scale);
            return d < 0 ? -mant : mant;
        }

        /// <summary>Chooses how a column is sent from its CLR type, its PostgreSQL type name and the values.</summary>
        public static TdsColumn ColumnFor(string name, Type clr, string pgType, IList<object[]> rows, int index)
        {
            TdsColumn c = new TdsColumn { Name = name ?? "" };
            if (clr == typeof(int)) { c.Type = 0x26; c.Length = 4; }
            else if (clr == typeof(short) || clr == typeof(byte)) { c.Type = 0x26; c.Length = 2; }
            else if (clr == typeof(long) || clr == typeof(uint)) { c.Type = 0x26; c.Length = 8; }
            else if (clr == typeof(bool)) { c.Type = 0x68; c.Length = 1; }
            else if (clr == typeof(float)) { c.Type = 0x6D; c.Length = 4; }
            else if (clr == typeof(double)) { c.Type = 0x6D; c.Length = 8; }
            else if (clr == typeof(Guid)) { c.Type = 0x24; c.Length = 16; }
            else if (clr == typeof(DateTime) && pgType == "date") { c.Type = 0x28; }
            else if (clr == typeof(DateTime) || clr == typeof(DateTimeOffset)) { c.Type = 0x6F; c.Length = 8; }
            else if (clr == typeof(TimeSpan) && pgType.StartsWith("time")) { c.Type = 0x29; c.Scale = 7; }
            else if (clr == typeof(decimal))
            {
                c.Type = 0x6A;
                int scale = 0;
                foreach (object[] row in rows)
                    if (row[index] is decimal) scale = Math.Max(scale, ScaleOf((decimal)row[index]));
                c.Scale = (byte)scale;
            }
            else if (clr == typeof(byte[]))
            {
                c.Type = 0xA5;
                int max = 0;
                foreach (object[] row in rows)
                    if (row[index] is byte[]) max = Math.Max(max, ((byte[])row[index]).Length);
                c.Length = max <= 8000 ? 8000 : 0xFFFF;
            }
            else
            {
                // Every CLR type not matched above, including text from varchar-like sources, goes
                // out as nvarchar. Its length is 8000 bytes or max, chosen from the values in the
                // rows. SQL Server sends varchar columns as varchar with their declared length.
                c.Type = 0xE7;
                int max = 0;
                foreach (object[] row in rows)
                {
                    object v = row[index];
                    if (v == null || v is DBNull) continue;
                    if (!(v is string)) row[index] = v = Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
                    max = Math.Max(max, ((string)v).Length);
                }
                c.Length = max <= 4000 ? 8000 : 0xFFFF;
            }
            return c;
        }

        /// <summary>A column for one value (output parameters).</summary>
        public static TdsColumn ColumnForValue(object v)
        {
            List<object[]> rows = new List<object[]> { new object[] { v } };
            Type clr = v == null || v is DBNull ? typeof(string) : v.GetType();
            return ColumnFor("", clr, "", rows, 0);
        }
    }

    /// <summary>A SQL Server error: number, class (severity) and message, sent as an ERROR token.</summary>
    internal class SqlError : Exception
    {
        public readonly int Number;
        public readonly int Class;
        public readonly int State;

        public SqlError(int number, int cls, string message) : this(number, cls, 1, message) { }

        public SqlError(int number, int cls, int state, string message) : base(message)
        {
            Number = number;
            Class = cls;
            State = state;
        }
    }
}

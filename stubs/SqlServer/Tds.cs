// The TDS 7.x wire protocol (MS-TDS): packets, the tokens the server sends, and the values the client sends.
using System.Data.SqlTypes;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Carries TDS traffic between socket bytes and SqlType values. TdsStream joins incoming packets,
/// each an 8-byte header and a body, until the EOM status bit, and splits outgoing data into
/// packets of PacketSize. TdsReader walks a received message little-endian, and its TypeInfo result
/// is the tuple that Value needs to read one parameter value. TdsWriter builds reply tokens in its
/// MemoryStream, with TypeInfo and Value written in pairs and each value passed through
/// SqlType.Coerce first. The Tds class holds the shared constants and picks a string code page from
/// a collation.
/// </summary>
public static class Tds
{
    // packet types
    public const byte SqlBatch = 1, Rpc = 3, Reply = 4, Attention = 6, BulkLoad = 7, TransMgr = 14, Login7 = 16, PreLogin = 18;
    // packet status bits
    public const byte Eom = 1, ResetConnection = 8, ResetConnectionSkipTran = 0x10;
    // tokens
    public const byte ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF, Error = 0xAA, Info = 0xAB,
        EnvChange = 0xE3, LoginAck = 0xAD, ReturnStatus = 0x79, ReturnValue = 0xAC;
    // DONE status
    public const ushort DoneMore = 1, DoneError = 2, DoneInXact = 4, DoneCount = 0x10, DoneAttn = 0x20;
    // DONE CurCmd values SqlClient looks at (a SELECT's count does not add to RecordsAffected)
    public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3, CmdDelete = 0xC4, CmdUpdate = 0xC5, CmdMerge = 0x117;

    /// <summary>Turkish_CI_AS (LCID 0x041F, case-insensitive, code page 1254) for the program's Turkish data.</summary>
    public static readonly byte[] Collation = { 0x1F, 0x04, 0xD0, 0x00, 0x00 };

    static Tds() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public static Encoding CodePage(byte[] collation)
    {
        int lcid = collation == null ? 0 : collation[0] | (collation[1] << 8) | ((collation[2] & 0x0F) << 16);
        // Only these three LCIDs get their own code page, every other LCID falls back to 1252, and
        // the sort-id byte is ignored; SQL Server derives the code page from any collation.
        return Encoding.GetEncoding(lcid switch { 0x041F => 1254, 0x0419 => 1251, 0x0408 => 1253, _ => 1252 });
    }
}

/// <summary>Reads whole TDS messages (one or more packets up to the EOM bit) from the socket.</summary>
public sealed class TdsStream
{
    readonly Stream _s;
    byte _packetId;
    public int PacketSize = 4096;
    public TdsStream(Stream s) => _s = s;

    public (byte type, byte status, byte[] data) ReadMessage()
    {
        var body = new MemoryStream();
        var header = new byte[8];
        byte type = 0, status = 0;
        bool first = true;
        while (true)
        {
            if (!ReadAll(header)) return (0, 0, null);
            int len = (header[2] << 8) | header[3];
            if (first) { type = header[0]; status = header[1]; first = false; }
            var chunk = new byte[len - 8];
            if (!ReadAll(chunk)) return (0, 0, null);
            body.Write(chunk);
            if ((header[1] & Tds.Eom) != 0) return (type, status, body.ToArray());
        }
    }

    bool ReadAll(byte[] buf)
    {
        int n = 0;
        while (n < buf.Length)
        {
            int r = _s.Read(buf, n, buf.Length - n);
            if (r <= 0) return false;
            n += r;
        }
        return true;
    }

    public void WriteMessage(byte type, byte[] data, int length)
    {
        int max = PacketSize - 8, pos = 0;
        do
        {
            int n = Math.Min(max, length - pos);
            var h = new byte[8];
            h[0] = type;
            h[1] = (byte)(pos + n >= length ? Tds.Eom : 0);
            h[2] = (byte)((n + 8) >> 8); h[3] = (byte)(n + 8);
            // Bytes 4-5 and 7 of the header stay zero, whereas SQL Server puts the session's SPID
            // in bytes 4-5.
            h[6] = ++_packetId;
            _s.Write(h);
            _s.Write(data, pos, n);
            pos += n;
        } while (pos < length);
        _s.Flush();
    }
}

/// <summary>Little-endian reader over a received message.</summary>
public sealed class TdsReader
{
    public readonly byte[] B;
    public int Pos;
    public TdsReader(byte[] b, int pos = 0) { B = b; Pos = pos; }
    public bool End => Pos >= B.Length;
    public byte U8() => B[Pos++];
    public ushort U16() { var v = BitConverter.ToUInt16(B, Pos); Pos += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(B, Pos); Pos += 4; return v; }
    public uint U32() { var v = BitConverter.ToUInt32(B, Pos); Pos += 4; return v; }
    public long I64() { var v = BitConverter.ToInt64(B, Pos); Pos += 8; return v; }
    public ulong U64() { var v = BitConverter.ToUInt64(B, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var v = B.AsSpan(Pos, n).ToArray(); Pos += n; return v; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(B, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Ucs2(U8());

    /// <summary>Skips ALL_HEADERS (TDS 7.2+), returning the transaction descriptor if there is one.</summary>
    public long AllHeaders()
    {
        int start = Pos, total = I32();
        long tx = 0;
        while (Pos < start + total)
        {
            int hStart = Pos, hLen = I32();
            if (U16() == 2) tx = I64();
            Pos = hStart + hLen;
        }
        Pos = start + total;
        return tx;
    }

    /// <summary>Reads a TYPE_INFO as the client sends it for an RPC parameter.</summary>
    public (SqlType type, byte wire, int lenBytes, byte[] collation) TypeInfo()
    {
        byte t = U8();
        byte[] coll = null;
        switch (t)
        {
            case 0x30: return (new(K.TinyInt), t, 1, null);
            case 0x32: return (new(K.Bit), t, 1, null);
            case 0x34: return (new(K.SmallInt), t, 2, null);
            case 0x38: return (new(K.Int), t, 4, null);
            case 0x7F: return (new(K.BigInt), t, 8, null);
            case 0x3B: return (new(K.Real), t, 4, null);
            case 0x3E: return (new(K.Float), t, 8, null);
            case 0x3D: return (new(K.DateTime), t, 8, null);
            case 0x3A: return (new(K.SmallDateTime), t, 4, null);
            case 0x3C: return (new(K.Money, 0, 19, 4), t, 8, null);
            case 0x7A: return (new(K.SmallMoney, 0, 10, 4), t, 4, null);
            case 0x1F: return (new(K.NVarChar, 1), t, 0, null);
            case 0x26: { int l = U8(); return (new(l switch { 1 => K.TinyInt, 2 => K.SmallInt, 4 => K.Int, _ => K.BigInt }), t, l, null); }
            case 0x68: U8(); return (new(K.Bit), t, 1, null);
            case 0x6D: { int l = U8(); return (new(l == 4 ? K.Real : K.Float), t, l, null); }
            case 0x6E: { int l = U8(); return (l == 4 ? new(K.SmallMoney, 0, 10, 4) : new(K.Money, 0, 19, 4), t, l, null); }
            case 0x6F: { int l = U8(); return (new(l == 4 ? K.SmallDateTime : K.DateTime), t, l, null); }
            case 0x6A: case 0x6C: case 0x37: case 0x3F: { int l = U8(); byte p = U8(), s = U8(); return (new(K.Decimal, 0, p, s), t, l, null); }
            case 0x24: return (new(K.UniqueIdentifier), t, U8(), null);
            case 0x28: return (new(K.Date), t, 3, null);
            case 0x29: return (new(K.Time, 0, 0, U8()), t, 0, null);
            case 0x2A: return (new(K.DateTime2, 0, 0, U8()), t, 0, null);
            case 0x2B: return (new(K.DateTimeOffset, 0, 0, U8()), t, 0, null);
            case 0xA7: case 0xAF: case 0xE7: case 0xEF:
            {
                int l = U16(); coll = Bytes(5);
                bool uni = t is 0xE7 or 0xEF;
                K k = t switch { 0xA7 => K.VarChar, 0xAF => K.Char, 0xE7 => K.NVarChar, _ => K.NChar };
                return (new(k, l == 0xFFFF ? -1 : uni ? l / 2 : l), t, l, coll);
            }
            case 0xA5: case 0xAD: { int l = U16(); return (new(t == 0xA5 ? K.VarBinary : K.Binary, l == 0xFFFF ? -1 : l), t, l, null); }
            case 0x23: case 0x63: I32(); coll = Bytes(5); return (new(t == 0x63 ? K.NText : K.Text, -1), t, 0, coll);
            case 0x22: I32(); return (new(K.Image, -1), t, 0, null);
            case 0xF1: if (U8() != 0) { BVarChar(); BVarChar(); Ucs2(U16()); } return (new(K.Xml, -1), t, 0xFFFF, null);
            // Types this switch does not list end here with error 8009, among them sql_variant,
            // user-defined types and table-valued parameters, all of which SQL Server accepts.
            default: throw new TSqlException(8009, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x{t:X2} is unknown.");
        }
    }

    /// <summary>Reads one value of the given TYPE_INFO; null for NULL.</summary>
    public object Value((SqlType type, byte wire, int lenBytes, byte[] collation) ti)
    {
        var (type, wire, lenBytes, coll) = ti;
        int len;
        switch (wire)
        {
            case 0x1F: return null;
            case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: case 0x3B: case 0x3E: case 0x3D: case 0x3A: case 0x3C: case 0x7A:
                return Fixed(type.Kind, lenBytes);
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                len = U8();
                return len == 0 ? null : Fixed(type.Kind, len);
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
            {
                len = U8();
                if (len == 0) return null;
                bool positive = U8() == 1;
                var mag = new byte[16];
                Array.Copy(B, Pos, mag, 0, len - 1); Pos += len - 1;
                var data = new int[4];
                for (int i = 0; i < 4; i++) data[i] = BitConverter.ToInt32(mag, i * 4);
                var sd = new SqlDecimal(type.Precision, type.Scale, positive, data);
                // SqlDecimal.Value throws OverflowException outside System.Decimal's range, so a
                // high-precision value that SQL Server accepts can fail here.
                return sd.Value;
            }
            case 0x24: len = U8(); return len == 0 ? null : new Guid(Bytes(16));
            case 0x28: len = U8(); return len == 0 ? null : Days3();
            case 0x29: len = U8(); return len == 0 ? null : TimeOfDay(len, type.Scale);
            case 0x2A:
            {
                len = U8(); if (len == 0) return null;
                var t = TimeOfDay(len - 3, type.Scale);
                return Days3().Add(t);
            }
            case 0x2B:
            {
                len = U8(); if (len == 0) return null;
                var t = TimeOfDay(len - 5, type.Scale);
                var utc = Days3().Add(t);
                short off = (short)U16();
                return new DateTimeOffset(utc.AddMinutes(off), TimeSpan.FromMinutes(off));
            }
            case 0x23: case 0x63: case 0x22:
            {
                len = I32();
                if (len < 0) return null;
                var bytes = Bytes(len);
                return wire == 0x22 ? bytes : wire == 0x63 ? Encoding.Unicode.GetString(bytes) : Tds.CodePage(coll).GetString(bytes);
            }
            default:
            {
                byte[] bytes;
                if (lenBytes == 0xFFFF)
                {
                    ulong total = U64();
                    if (total == ulong.MaxValue) return null;
                    var ms = new MemoryStream();
                    for (int chunk = I32(); chunk != 0; chunk = I32()) ms.Write(Bytes(chunk));
                    bytes = ms.ToArray();
                }
                else
                {
                    len = U16();
                    if (len == 0xFFFF) return null;
                    bytes = Bytes(len);
                }
                if (type.IsBinary) return bytes;
                if (wire is 0xE7 or 0xEF or 0xF1) return Encoding.Unicode.GetString(bytes);
                return Tds.CodePage(coll).GetString(bytes);
            }
        }
    }

    object Fixed(K kind, int len)
    {
        switch (kind)
        {
            case K.TinyInt: return U8();
            case K.SmallInt: return (short)U16();
            case K.Int: return I32();
            case K.BigInt: return I64();
            case K.Bit: return U8() != 0;
            case K.Real: var f = BitConverter.ToSingle(B, Pos); Pos += 4; return f;
            case K.Float: var d = BitConverter.ToDouble(B, Pos); Pos += 8; return d;
            case K.Money: { long hi = I32(); long lo = U32(); return ((hi << 32) | lo) / 10000m; }
            case K.SmallMoney: return I32() / 10000m;
            case K.SmallDateTime: { int days = U16(), mins = U16(); return new DateTime(1900, 1, 1).AddDays(days).AddMinutes(mins); }
            default: // datetime
            {
                int days = I32(); uint ticks = U32();
                return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0)));
            }
        }
    }

    DateTime Days3() { int d = B[Pos] | (B[Pos + 1] << 8) | (B[Pos + 2] << 16); Pos += 3; return DateTime.MinValue.AddDays(d); }

    TimeSpan TimeOfDay(int len, byte scale)
    {
        ulong v = 0;
        for (int i = 0; i < len; i++) v |= (ulong)B[Pos + i] << (8 * i);
        Pos += len;
        return TimeSpan.FromTicks((long)v * (long)Math.Pow(10, 7 - scale));
    }
}

/// <summary>Builds a reply message: tokens and values in TDS 7.4 form.</summary>
public sealed class TdsWriter
{
    public readonly MemoryStream Ms = new();
    public void U8(byte v) => Ms.WriteByte(v);
    public void U16(ushort v) => Ms.Write(BitConverter.GetBytes(v));
    public void I32(int v) => Ms.Write(BitConverter.GetBytes(v));
    public void U32(uint v) => Ms.Write(BitConverter.GetBytes(v));
    public void I64(long v) => Ms.Write(BitConverter.GetBytes(v));
    public void Bytes(byte[] b) => Ms.Write(b);
    public void BVarChar(string s) { U8((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void USVarChar(string s) { U16((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void Reset() => Ms.SetLength(0);

    /// <summary>Writes a token whose body starts with a 2-byte length.</summary>
    void Sized(byte token, Action body)
    {
        U8(token);
        long at = Ms.Position;
        U16(0);
        body();
        long end = Ms.Position;
        Ms.Position = at;
        U16((ushort)(end - at - 2));
        Ms.Position = end;
    }

    public void EnvChange(byte type, string newValue, string oldValue) => Sized(Tds.EnvChange, () => { U8(type); BVarChar(newValue); BVarChar(oldValue); });

    public void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue) => Sized(Tds.EnvChange, () =>
    {
        U8(type);
        U8((byte)newValue.Length); Bytes(newValue);
        U8((byte)oldValue.Length); Bytes(oldValue);
    });

    public void Message(bool error, int number, byte state, byte cls, string text, string server, int line) => Sized(error ? Tds.Error : Tds.Info, () =>
    {
        I32(number); U8(state); U8(cls);
        USVarChar(text.Length > 4000 ? text[..4000] : text);
        // The procedure name is always sent empty, even where SQL Server would name the procedure
        // that raised the message.
        BVarChar(server); BVarChar("");
        I32(line);
    });

    public void LoginAck(uint tdsVersion, string progName, byte major, byte minor, ushort build) => Sized(Tds.LoginAck, () =>
    {
        U8(1);
        U8((byte)(tdsVersion >> 24)); U8((byte)(tdsVersion >> 16)); U8((byte)(tdsVersion >> 8)); U8((byte)tdsVersion);
        BVarChar(progName);
        U8(major); U8(minor); U8((byte)(build >> 8)); U8((byte)build);
    });

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        U8(token); U16(status); U16(curCmd); I64(count);
    }

    public void ReturnStatus(int value) { U8(Tds.ReturnStatus); I32(value); }

    public void ColMetadata(IList<Column> cols)
    {
        U8(Tds.ColMetadata);
        U16((ushort)cols.Count);
        foreach (var c in cols)
        {
            U32(0);          // user type
            // Every column is flagged nullable here, while SQL Server reports each column's real
            // nullability.
            U16(c.Identity ? (ushort)0x0019 : (ushort)0x0009); // nullable, updatable unknown, identity
            TypeInfo(c.Type);
            BVarChar(c.Name);
        }
    }

    public void Row(IList<Column> cols, object[] values)
    {
        U8(Tds.Row);
        for (int i = 0; i < cols.Count; i++) Value(cols[i].Type, values[i]);
    }

    public void ReturnValue(ushort ordinal, string name, SqlType type, object value)
    {
        U8(Tds.ReturnValue);
        U16(ordinal); BVarChar(name);
        U8(1);      // output parameter
        U32(0); U16(0x0009);
        TypeInfo(type);
        Value(type, value);
    }

    /// <summary>The wire form chosen for each SQL type (nullable "N" types, unicode strings, PLP for max).</summary>
    public void TypeInfo(SqlType t)
    {
        switch (t.Kind)
        {
            case K.TinyInt: U8(0x26); U8(1); break;
            case K.SmallInt: U8(0x26); U8(2); break;
            case K.Int: U8(0x26); U8(4); break;
            case K.BigInt: U8(0x26); U8(8); break;
            case K.Bit: U8(0x68); U8(1); break;
            // The length is always 17, whatever the precision; SQL Server sends 5, 9, 13 or 17 to
            // match the precision.
            case K.Decimal: U8(0x6A); U8(17); U8(t.Precision == 0 ? (byte)38 : t.Precision); U8(t.Scale); break;
            case K.Money: U8(0x6E); U8(8); break;
            case K.SmallMoney: U8(0x6E); U8(4); break;
            case K.Float: U8(0x6D); U8(8); break;
            case K.Real: U8(0x6D); U8(4); break;
            case K.DateTime: U8(0x6F); U8(8); break;
            case K.SmallDateTime: U8(0x6F); U8(4); break;
            case K.Date: U8(0x28); break;
            case K.Time: U8(0x29); U8(t.Scale); break;
            case K.DateTime2: U8(0x2A); U8(t.Scale); break;
            case K.DateTimeOffset: U8(0x2B); U8(t.Scale); break;
            case K.UniqueIdentifier: U8(0x24); U8(16); break;
            case K.VarBinary: case K.Binary: case K.Image:
                // Binary and image values also go as varbinary, while SQL Server sends them with
                // their own binary and image wire types.
                U8(0xA5); U16(t.IsMax || t.Length > 8000 ? (ushort)0xFFFF : (ushort)Math.Max(1, t.Length)); break;
            default: // all character data goes as nvarchar
                // Xml and sql_variant values also take this nvarchar form, unlike SQL Server,
                // which sends them with their own xml and sql_variant wire types.
                U8(0xE7); U16(t.IsMax || t.Length > 4000 ? (ushort)0xFFFF : (ushort)(Math.Max(1, t.Length) * 2)); Bytes(Tds.Collation); break;
        }
    }

    public void Value(SqlType t, object v)
    {
        if (v is DBNull) v = null;
        if (v != null) v = t.Coerce(v);
        switch (t.Kind)
        {
            case K.TinyInt: if (v == null) U8(0); else { U8(1); U8((byte)v); } break;
            case K.SmallInt: if (v == null) U8(0); else { U8(2); U16((ushort)(short)v); } break;
            case K.Int: if (v == null) U8(0); else { U8(4); I32((int)v); } break;
            case K.BigInt: if (v == null) U8(0); else { U8(8); I64((long)v); } break;
            case K.Bit: if (v == null) U8(0); else { U8(1); U8((bool)v ? (byte)1 : (byte)0); } break;
            case K.Decimal:
                if (v == null) { U8(0); break; }
                {
                    var sd = SqlDecimal.ConvertToPrecScale(new SqlDecimal((decimal)v), t.Precision == 0 ? 38 : t.Precision, t.Scale);
                    U8(17); U8(sd.IsPositive ? (byte)1 : (byte)0);
                    foreach (int part in sd.Data) I32(part);
                }
                break;
            case K.Money:
                if (v == null) { U8(0); break; }
                { long m = (long)Math.Round((decimal)v * 10000m); U8(8); I32((int)(m >> 32)); U32((uint)m); }
                break;
            case K.SmallMoney: if (v == null) U8(0); else { U8(4); I32((int)Math.Round((decimal)v * 10000m)); } break;
            case K.Float: if (v == null) U8(0); else { U8(8); Bytes(BitConverter.GetBytes((double)v)); } break;
            case K.Real: if (v == null) U8(0); else { U8(4); Bytes(BitConverter.GetBytes((float)v)); } break;
            case K.DateTime:
                if (v == null) { U8(0); break; }
                {
                    var d = (DateTime)v;
                    U8(8); I32((d.Date - new DateTime(1900, 1, 1)).Days);
                    U32((uint)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                }
                break;
            case K.SmallDateTime:
                if (v == null) { U8(0); break; }
                {
                    var d = (DateTime)v;
                    U8(4); U16((ushort)(d.Date - new DateTime(1900, 1, 1)).Days); U16((ushort)Math.Round(d.TimeOfDay.TotalMinutes));
                }
                break;
            case K.Date: if (v == null) U8(0); else { U8(3); Days3((DateTime)v); } break;
            case K.Time: if (v == null) U8(0); else { U8((byte)TimeLen(t.Scale)); TimeOfDay(((TimeSpan)v).Ticks, t.Scale); } break;
            case K.DateTime2:
                if (v == null) { U8(0); break; }
                { var d = (DateTime)v; U8((byte)(TimeLen(t.Scale) + 3)); TimeOfDay(d.TimeOfDay.Ticks, t.Scale); Days3(d); }
                break;
            case K.DateTimeOffset:
                if (v == null) { U8(0); break; }
                {
                    var o = (DateTimeOffset)v; var u = o.UtcDateTime;
                    U8((byte)(TimeLen(t.Scale) + 5)); TimeOfDay(u.TimeOfDay.Ticks, t.Scale); Days3(u); U16((ushort)(short)o.Offset.TotalMinutes);
                }
                break;
            case K.UniqueIdentifier: if (v == null) U8(0); else { U8(16); Bytes(((Guid)v).ToByteArray()); } break;
            case K.VarBinary: case K.Binary: case K.Image:
                Var(v as byte[], t.IsMax || t.Length > 8000);
                break;
            default:
                Var(v == null ? null : Encoding.Unicode.GetBytes((string)v), t.IsMax || t.Length > 4000);
                break;
        }
    }

    void Var(byte[] b, bool plp)
    {
        if (!plp) { if (b == null) U16(0xFFFF); else { U16((ushort)b.Length); Bytes(b); } return; }
        if (b == null) { I64(-1); return; }
        I64(b.Length);
        if (b.Length > 0) { I32(b.Length); Bytes(b); }
        I32(0);
    }

    static int TimeLen(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

    void TimeOfDay(long ticks, byte scale)
    {
        ulong v = (ulong)(ticks / (long)Math.Pow(10, 7 - scale));
        for (int i = 0; i < TimeLen(scale); i++) U8((byte)(v >> (8 * i)));
    }

    void Days3(DateTime d)
    {
        int days = (d.Date - DateTime.MinValue).Days;
        U8((byte)days); U8((byte)(days >> 8)); U8((byte)(days >> 16));
    }
}

/// <summary>A result column: the name the client sees and its SQL type.</summary>
public sealed class Column
{
    public string Name;
    public SqlType Type;
    public bool Identity; // an identity column (SET FMTONLY ON's metadata for SqlBulkCopy)
    public Column(string name, SqlType type) { Name = name; Type = type; }
}

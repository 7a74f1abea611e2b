// SQL Server data types as the stand-in knows them: the declared T-SQL type, its PostgreSQL storage type,
// its TDS wire form, and how a value of it is written as a PostgreSQL literal.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>
/// Holds a SQL Server type as a kind plus length, precision and scale. Parse and FromName read a
/// T-SQL type name into that form, and ToString spells it back. PgType and PgFormat give the
/// PostgreSQL type that stores it. Coerce brings a CLR value to the CLR type of the SQL type.
/// Literal writes a value as PostgreSQL text, going through Coerce for the date, time, guid, binary
/// and string kinds. A failed conversion becomes a TSqlException that carries a SQL Server error
/// number.
/// </summary>
public enum K
{
    TinyInt, SmallInt, Int, BigInt, Bit, Decimal, Money, SmallMoney, Float, Real,
    NVarChar, VarChar, NChar, Char, NText, Text, Xml,
    DateTime, SmallDateTime, DateTime2, Date, Time, DateTimeOffset,
    UniqueIdentifier, VarBinary, Binary, Image, Variant
}

public sealed class SqlType
{
    public K Kind;
    public int Length;      // characters (char types) or bytes (binary types); -1 = max
    public byte Precision;  // decimal precision
    public byte Scale;      // decimal scale, or fractional-second digits for time types

    public SqlType(K kind, int length = 0, byte precision = 0, byte scale = 0)
    {
        Kind = kind; Length = length; Precision = precision; Scale = scale;
    }

    public bool IsString => Kind is K.NVarChar or K.VarChar or K.NChar or K.Char or K.NText or K.Text or K.Xml;
    public bool IsBinary => Kind is K.VarBinary or K.Binary or K.Image;
    public bool IsMax => Length == -1 || Kind is K.NText or K.Text or K.Xml or K.Image;

    /// <summary>T-SQL spelling, e.g. nvarchar(50), decimal(18,2), datetime.</summary>
    public override string ToString()
    {
        string name = Kind.ToString().ToLowerInvariant();
        return Kind switch
        {
            K.NVarChar or K.VarChar or K.NChar or K.Char or K.VarBinary or K.Binary =>
                name + "(" + (Length == -1 ? "max" : Length.ToString(CultureInfo.InvariantCulture)) + ")",
            K.Decimal => $"decimal({Precision},{Scale})",
            K.DateTime2 or K.Time or K.DateTimeOffset => $"{name}({Scale})",
            K.Variant => "sql_variant",
            _ => name,
        };
    }

    /// <summary>Parses a T-SQL type name with optional arguments: "nvarchar(max)", "decimal(18, 2)", "int".</summary>
    public static SqlType Parse(string text)
    {
        text = text.Trim().Trim('[', ']');
        string name = text, args = null;
        int p = text.IndexOf('(');
        if (p >= 0)
        {
            name = text[..p].Trim().Trim('[', ']');
            args = text[(p + 1)..].TrimEnd(')', ' ');
        }
        var a = args?.Split(',').Select(s => s.Trim()).ToArray() ?? Array.Empty<string>();
        return FromName(name, a);
    }

    public static SqlType FromName(string name, string[] a)
    {
        int Arg(int i, int def) => a.Length > i
            ? (a[i].Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : int.Parse(a[i], CultureInfo.InvariantCulture))
            : def;
        switch (name.ToLowerInvariant())
        {
            case "tinyint": return new(K.TinyInt);
            case "smallint": return new(K.SmallInt);
            case "int": case "integer": return new(K.Int);
            case "bigint": return new(K.BigInt);
            case "bit": return new(K.Bit);
            case "decimal": case "numeric": case "dec": return new(K.Decimal, 0, (byte)Arg(0, 18), (byte)Arg(1, 0));
            case "money": return new(K.Money, 0, 19, 4);
            case "smallmoney": return new(K.SmallMoney, 0, 10, 4);
            case "float": return Arg(0, 53) <= 24 ? new(K.Real) : new(K.Float);
            case "real": return new(K.Real);
            case "nvarchar": case "sysname": return new(K.NVarChar, name.Equals("sysname", StringComparison.OrdinalIgnoreCase) ? 128 : Arg(0, 1));
            // A left-out length gives 1 here and in the other sized string and binary cases, in
            // every context; SQL Server uses 1 only in declarations and 30 in CAST and CONVERT.
            case "varchar": return new(K.VarChar, Arg(0, 1));
            case "nchar": return new(K.NChar, Arg(0, 1));
            case "char": return new(K.Char, Arg(0, 1));
            case "ntext": return new(K.NText, -1);
            case "text": return new(K.Text, -1);
            case "xml": return new(K.Xml, -1);
            case "datetime": return new(K.DateTime, 0, 0, 3);
            case "smalldatetime": return new(K.SmallDateTime);
            case "datetime2": return new(K.DateTime2, 0, 0, (byte)Arg(0, 7));
            case "date": return new(K.Date);
            case "time": return new(K.Time, 0, 0, (byte)Arg(0, 7));
            case "datetimeoffset": return new(K.DateTimeOffset, 0, 0, (byte)Arg(0, 7));
            case "uniqueidentifier": return new(K.UniqueIdentifier);
            case "varbinary": return new(K.VarBinary, Arg(0, 1));
            case "binary": return new(K.Binary, Arg(0, 1));
            case "image": return new(K.Image, -1);
            case "timestamp": case "rowversion": return new(K.Binary, 8);
            case "sql_variant": return new(K.Variant);
            default: throw new TSqlException(2715, $"Column, parameter, or variable #1: Cannot find data type {name}.");
        }
    }

    /// <summary>The PostgreSQL type that stores values of this type.</summary>
    public string PgType => Kind switch
    {
        K.TinyInt or K.SmallInt => "smallint",
        K.Int => "integer",
        K.BigInt => "bigint",
        K.Bit => "boolean",
        K.Decimal => Precision > 0 ? $"numeric({Precision},{Scale})" : "numeric",
        K.Money => "numeric(19,4)",
        K.SmallMoney => "numeric(10,4)",
        K.Float => "double precision",
        K.Real => "real",
        K.NVarChar or K.VarChar => Length == -1 ? "text" : $"varchar({Length})",
        K.NChar or K.Char => $"char({Length})",
        K.NText or K.Text or K.Xml or K.Variant => "text",
        K.DateTime => "timestamp(3)",
        K.SmallDateTime => "timestamp(0)",
        K.DateTime2 => $"timestamp({Math.Min((int)Scale, 6)})",
        K.Date => "date",
        K.Time => $"time({Math.Min((int)Scale, 6)})",
        K.DateTimeOffset => $"timestamptz({Math.Min((int)Scale, 6)})",
        K.UniqueIdentifier => "uuid",
        _ => "bytea",
    };

    /// <summary>PostgreSQL's format_type() of PgType: to tell whether ALTER COLUMN changes the stored type.</summary>
    public string PgFormat => Kind switch
    {
        K.NVarChar or K.VarChar => Length == -1 ? "text" : $"character varying({Length})",
        K.NChar or K.Char => $"character({Length})",
        K.DateTime or K.SmallDateTime or K.DateTime2 or K.Time => PgType + " without time zone",
        K.DateTimeOffset => $"timestamp({Math.Min((int)Scale, 6)}) with time zone",
        K.Float => "double precision",
        _ => PgType,
    };

    /// <summary>The T-SQL type SqlClient would see for a PostgreSQL result column without catalog information.</summary>
    public static SqlType FromPg(string pgTypeName) => pgTypeName switch
    {
        "smallint" => new(K.SmallInt),
        "integer" => new(K.Int),
        "bigint" => new(K.BigInt),
        "boolean" => new(K.Bit),
        "numeric" => new(K.Decimal, 0, 38, 0),
        "double precision" => new(K.Float),
        "real" => new(K.Real),
        "timestamp without time zone" => new(K.DateTime, 0, 0, 3),
        "timestamp with time zone" => new(K.DateTimeOffset, 0, 0, 7),
        "date" => new(K.Date),
        "time without time zone" => new(K.Time, 0, 0, 7),
        "uuid" => new(K.UniqueIdentifier),
        "bytea" => new(K.VarBinary, 8000),
        _ => new(K.NVarChar, 4000),
    };

    /// <summary>Brings a CLR value to the CLR type that belongs to this SQL type (variables keep their declared type).</summary>
    public object Coerce(object v)
    {
        if (v == null || v is DBNull) return null;
        var c = CultureInfo.InvariantCulture;
        try
        {
            switch (Kind)
            {
                case K.TinyInt: return Convert.ToByte(v is string s1 ? s1.Trim() : v, c);
                case K.SmallInt: return Convert.ToInt16(v is string s2 ? s2.Trim() : v, c);
                case K.Int: return v is bool b1 ? (b1 ? 1 : 0) : Convert.ToInt32(v is string s3 ? s3.Trim() : v, c);
                case K.BigInt: return v is bool b2 ? (b2 ? 1L : 0L) : Convert.ToInt64(v is string s4 ? s4.Trim() : v, c);
                case K.Bit: return v is string s5 ? (s5.Trim() == "1" || s5.Trim().Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ToBoolean(v, c);
                case K.Decimal: case K.Money: case K.SmallMoney:
                    var d = Convert.ToDecimal(v is string s6 ? s6.Trim() : v, c);
                    // Money and smallmoney keep all their decimal places here, while SQL Server
                    // holds them to four.
                    return Kind == K.Decimal && Precision > 0 ? Math.Round(d, Scale, MidpointRounding.AwayFromZero) : d;
                case K.Float: return Convert.ToDouble(v, c);
                case K.Real: return Convert.ToSingle(v, c);
                case K.DateTime: case K.SmallDateTime: case K.DateTime2: case K.Date:
                    var dt = v switch { DateTime x => x, DateTimeOffset o => o.DateTime, DateOnly o => o.ToDateTime(TimeOnly.MinValue), _ => DateTime.Parse(Convert.ToString(v, c), c) };
                    return Kind == K.Date ? dt.Date : dt;
                case K.Time: return v switch { TimeSpan t => t, TimeOnly t => t.ToTimeSpan(), DateTime t => t.TimeOfDay, _ => TimeSpan.Parse(Convert.ToString(v, c), c) };
                case K.DateTimeOffset: return v switch { DateTimeOffset o => o, DateTime t => new DateTimeOffset(t.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(t, DateTimeKind.Utc) : t), _ => DateTimeOffset.Parse(Convert.ToString(v, c), c) };
                case K.UniqueIdentifier: return v is Guid g ? g : Guid.Parse(Convert.ToString(v, c));
                // Every string becomes UTF-16 bytes here; SQL Server converts a varchar value by
                // its code page bytes instead.
                case K.VarBinary: case K.Binary: case K.Image: return v is byte[] ? v : Encoding.Unicode.GetBytes(Convert.ToString(v, c));
                default:
                    // A DateTime becomes yyyy-MM-dd HH:mm:ss.fff text here, unlike SQL Server's
                    // default datetime-to-string conversion, which uses a month-name style without
                    // seconds.
                    return v switch
                    {
                        string s => s,
                        bool bb => bb ? "1" : "0",
                        DateTime t => t.ToString("yyyy-MM-dd HH:mm:ss.fff", c),
                        IFormattable f => f.ToString(null, c),
                        _ => v.ToString(),
                    };
            }
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        {
            throw new TSqlException(IsString ? 8114 : 245, $"Conversion failed when converting the value '{v}' to data type {this}.");
        }
    }

    /// <summary>A PostgreSQL literal for a value of this type (variables and parameters are inlined this way).</summary>
    public string Literal(object v)
    {
        var c = CultureInfo.InvariantCulture;
        if (v == null || v is DBNull) return IsString || Kind == K.Variant ? "NULL" : $"CAST(NULL AS {PgType})";
        static string Q(string s) => "'" + s.Replace("\0", "").Replace("'", "''") + "'";
        static string Num(string s) => s.StartsWith('-') ? "(" + s + ")" : s;
        switch (Kind)
        {
            case K.Int: return Num(Convert.ToInt32(v, c).ToString(c));
            case K.TinyInt: case K.SmallInt: return $"CAST({Num(Convert.ToInt16(v, c).ToString(c))} AS smallint)";
            case K.BigInt: return $"CAST({Num(Convert.ToInt64(v, c).ToString(c))} AS bigint)";
            case K.Bit: return Convert.ToBoolean(v, c) ? "true" : "false";
            case K.Decimal: case K.Money: case K.SmallMoney: return Num(Convert.ToDecimal(v, c).ToString(c));
            case K.Float: return $"CAST({Q(Convert.ToDouble(v, c).ToString("R", c))} AS double precision)";
            case K.Real: return $"CAST({Q(Convert.ToSingle(v, c).ToString("R", c))} AS real)";
            case K.DateTime: case K.SmallDateTime: case K.DateTime2:
                return $"CAST({Q(((DateTime)Coerce(v)).ToString("yyyy-MM-dd HH:mm:ss.ffffff", c))} AS timestamp)";
            case K.Date: return $"CAST({Q(((DateTime)Coerce(v)).ToString("yyyy-MM-dd", c))} AS date)";
            case K.Time: return $"CAST({Q(((TimeSpan)Coerce(v)).ToString("c", c))} AS time)";
            case K.DateTimeOffset: return $"CAST({Q(((DateTimeOffset)Coerce(v)).ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", c))} AS timestamptz)";
            case K.UniqueIdentifier: return $"CAST({Q(Coerce(v).ToString())} AS uuid)";
            case K.VarBinary: case K.Binary: case K.Image: return $"CAST('\\x{Convert.ToHexString((byte[])Coerce(v))}' AS bytea)";
            default: return Q((string)Coerce(v)); // untyped, so PostgreSQL converts it where it is used, as SQL Server does
        }
    }
}

/// <summary>An error to send to the client as a SQL Server error with its number.</summary>
public sealed class TSqlException : Exception
{
    public int Number;
    public byte Class;
    public byte State = 1;
    public bool AbortsBatch;
    public int Line;          // line of the statement in its batch
    public string Statement;  // the statement's text (for the log)
    public TSqlException(int number, string message, byte cls = 16, bool abortsBatch = true) : base(message)
    {
        Number = number; Class = cls; AbortsBatch = abortsBatch;
    }
}

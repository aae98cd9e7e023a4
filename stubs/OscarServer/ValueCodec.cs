// A stand-in for the Oscar database server, written for this project's tests and example.
// Value encodings of the wire protocol, written from the layouts the client's TypeConverterV2
// reads and writes: the base-100 number format, strings (short and chunked form), date, time,
// timestamp, time with zone, intervals, bool and row ids. Both directions: bind values sent by the
// client are decoded into SQLite values, and SQLite values are encoded into row values per the
// column's type OID.

using System.Globalization;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace OscarServer;

internal static class ValueCodec
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    #region Numbers

    private const byte ZeroByte = 0x80;
    private const byte PositiveMask = 0xC0;
    private const byte NegativeLenMask = 0x3F;
    private const byte NegativeEnd = 0x66;

    /// <summary>
    /// Integer layout: a header byte (0xC0 + count of base-100 digits for positive values,
    /// 0x3F - count for negative ones), then the digits most significant first with trailing zero
    /// digits dropped (positive: digit+1; negative: 101-digit, then the terminator 0x66).
    /// Zero is the single byte 0x80.
    /// </summary>
    public static byte[] EncodeNumber(long value)
    {
        if (value == 0) return new[] { ZeroByte };
        bool negative = value < 0;
        BigInteger magnitude = BigInteger.Abs(new BigInteger(value));
        var groups = IntegerGroups(magnitude);
        int len = groups.Count;
        int last = groups.Count - 1;
        while (last > 0 && groups[last] == 0) last--;
        var result = new List<byte>(len + 2);
        if (!negative)
        {
            result.Add((byte)(PositiveMask + len));
            for (int i = 0; i <= last; i++) result.Add((byte)(groups[i] + 1));
        }
        else
        {
            result.Add((byte)(NegativeLenMask - len));
            for (int i = 0; i <= last; i++) result.Add((byte)(101 - groups[i]));
            result.Add(NegativeEnd);
        }
        return result.ToArray();
    }

    /// <summary>
    /// Double layout: as the integer layout, with every integer digit kept, followed by up to
    /// three base-100 fraction digits (six decimal places, trailing zero digits dropped). Values
    /// without a fraction are encoded as integers; magnitudes below 1e-9 as zero.
    /// </summary>
    public static byte[] EncodeNumber(double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
            throw new OscarSqlException("22003", "value out of range: " + value.ToString(Inv));
        if (value < 1e-9 && value > -1e-9) return new[] { ZeroByte };
        bool negative = value < 0;
        double a = Math.Abs(value);
        double ipD = Math.Floor(a);
        long micro = (long)Math.Round((a - ipD) * 1e6, MidpointRounding.AwayFromZero);
        BigInteger ip = new BigInteger(ipD);
        if (micro >= 1_000_000) { ip += 1; micro -= 1_000_000; }
        if (micro == 0)
        {
            if (ip <= long.MaxValue)
                return EncodeNumber(negative ? -(long)ip : (long)ip);
        }

        var groups = IntegerGroups(ip);
        var frac = new List<int> { (int)(micro / 10000), (int)(micro / 100 % 100), (int)(micro % 100) };
        while (frac.Count > 0 && frac[^1] == 0) frac.RemoveAt(frac.Count - 1);
        if (micro == 0)
        {
            // An integer beyond long: drop the trailing zero digits as the integer layout does.
            int last = groups.Count - 1;
            while (last > 0 && groups[last] == 0) last--;
            int len0 = groups.Count;
            groups = groups.GetRange(0, last + 1);
            return Assemble(negative, len0, groups, frac);
        }
        return Assemble(negative, groups.Count, groups, frac);
    }

    private static byte[] Assemble(bool negative, int intLen, List<int> intDigits, List<int> fracDigits)
    {
        var result = new List<byte>(intDigits.Count + fracDigits.Count + 2);
        if (!negative)
        {
            result.Add((byte)(PositiveMask + intLen));
            foreach (var g in intDigits) result.Add((byte)(g + 1));
            foreach (var g in fracDigits) result.Add((byte)(g + 1));
        }
        else
        {
            result.Add((byte)(NegativeLenMask - intLen));
            foreach (var g in intDigits) result.Add((byte)(101 - g));
            foreach (var g in fracDigits) result.Add((byte)(101 - g));
            result.Add(NegativeEnd);
        }
        return result.ToArray();
    }

    /// <summary>Base-100 digits of a non-negative integer, most significant first; zero gives [0].</summary>
    private static List<int> IntegerGroups(BigInteger magnitude)
    {
        var groups = new List<int>();
        do
        {
            groups.Add((int)(magnitude % 100));
            magnitude /= 100;
        } while (!magnitude.IsZero);
        groups.Reverse();
        return groups;
    }

    /// <summary>
    /// Decodes the number layout into a long when it has no fraction digits and fits, else into
    /// a double.
    /// </summary>
    public static object DecodeNumber(byte[] b)
    {
        if (b == null || b.Length == 0) throw new OscarSqlException("22P02", "invalid number encoding: empty");
        if (b.Length == 1 && b[0] == ZeroByte) return 0L;
        bool positive = (b[0] & PositiveMask) == PositiveMask;
        int n;
        int end = b.Length;
        if (positive)
        {
            n = b[0] - PositiveMask;
        }
        else
        {
            n = NegativeLenMask - b[0];
            if (end > 1 && b[end - 1] == NegativeEnd) end--;
        }
        BigInteger intPart = BigInteger.Zero;
        decimal frac = 0m;
        decimal scale = 1m;
        bool hasFraction = false;
        for (int i = 1; i < end; i++)
        {
            int digit = positive ? b[i] - 1 : 101 - b[i];
            if (digit < 0 || digit > 99) throw new OscarSqlException("22P02", "invalid number encoding");
            if (i - 1 < n)
            {
                intPart = intPart * 100 + digit;
            }
            else
            {
                scale /= 100m;
                frac += digit * scale;
                if (digit != 0) hasFraction = true;
            }
        }
        int present = Math.Min(end - 1, n);
        for (int i = present; i < n; i++) intPart *= 100;
        if (!hasFraction && intPart <= long.MaxValue)
            return positive ? (long)intPart : -(long)intPart;
        double d = (double)intPart + (double)frac;
        return positive ? d : -d;
    }

    #endregion

    #region Strings

    private const int StringMaxLen = 0xF0;
    private const byte StringLongMark = 0xFE;

    /// <summary>
    /// The client's string layout: a length byte then the bytes when they fit in 240 bytes,
    /// otherwise 0xFE, chunks of 240 bytes each behind 0xF0, the partial chunk behind its length,
    /// and a closing 0. The empty string is length 1 with a single NUL.
    /// </summary>
    public static byte[] EncodeString(string s, Encoding enc)
    {
        if (s.Length == 0)
        {
            var nul = enc.GetBytes("\0");
            var r = new byte[nul.Length + 1];
            r[0] = 1;
            Array.Copy(nul, 0, r, 1, nul.Length);
            return r;
        }
        var data = enc.GetBytes(s);
        if (data.Length <= StringMaxLen)
        {
            var r = new byte[data.Length + 1];
            r[0] = (byte)data.Length;
            Array.Copy(data, 0, r, 1, data.Length);
            return r;
        }
        var ms = new MemoryStream(data.Length + data.Length / StringMaxLen + 3);
        ms.WriteByte(StringLongMark);
        int off = 0;
        while (data.Length - off >= StringMaxLen)
        {
            ms.WriteByte(StringMaxLen);
            ms.Write(data, off, StringMaxLen);
            off += StringMaxLen;
        }
        if (off < data.Length)
        {
            ms.WriteByte((byte)(data.Length - off));
            ms.Write(data, off, data.Length - off);
        }
        ms.WriteByte(0);
        return ms.ToArray();
    }

    /// <summary>
    /// A string as a binary row value: the string layout with the length byte of the short form
    /// dropped; the chunked form is sent whole.
    /// </summary>
    public static byte[] EncodeStringValue(string s, Encoding enc)
    {
        var full = EncodeString(s, enc);
        if (full[0] == StringLongMark) return full;
        return full.AsSpan(1).ToArray();
    }

    /// <summary>Reverses <see cref="EncodeString"/>; a lone NUL is the empty string.</summary>
    public static string DecodeString(byte[] b, Encoding enc)
    {
        if (b.Length == 0) return "";
        string s;
        if (b[0] == StringLongMark)
        {
            var ms = new MemoryStream(b.Length);
            int i = 1;
            while (i < b.Length)
            {
                int c = b[i++];
                if (c == 0) break;
                c = Math.Min(c, b.Length - i);
                ms.Write(b, i, c);
                i += c;
            }
            s = enc.GetString(ms.ToArray());
        }
        else
        {
            int len = Math.Min(b[0], b.Length - 1);
            s = enc.GetString(b, 1, len);
        }
        return s == "\0" ? "" : s;
    }

    #endregion

    #region Dates and times

    private const long TicksPerMicrosecond = 10L;

    private static void PutBE32(byte[] buf, int off, long v)
    {
        uint n = unchecked((uint)v);
        buf[off] = (byte)(n >> 24);
        buf[off + 1] = (byte)(n >> 16);
        buf[off + 2] = (byte)(n >> 8);
        buf[off + 3] = (byte)n;
    }

    private static long GetBE32(byte[] b, int off) =>
        (uint)((b[off] << 24) | (b[off + 1] << 16) | (b[off + 2] << 8) | b[off + 3]);

    private static int Micro(long ticks) => (int)(ticks / TicksPerMicrosecond % 1_000_000);

    /// <summary>Date layout, 8 bytes: century+100, year in century+100, month, day, hour+1, minute+1, second+1, 0.</summary>
    public static byte[] EncodeDate(DateTime d)
    {
        var v = new byte[8];
        v[0] = (byte)(d.Year / 100 + 100);
        v[1] = (byte)(d.Year % 100 + 100);
        v[2] = (byte)d.Month;
        v[3] = (byte)d.Day;
        v[4] = (byte)(d.Hour + 1);
        v[5] = (byte)(d.Minute + 1);
        v[6] = (byte)(d.Second + 1);
        return v;
    }

    /// <summary>Timestamp layout, 11 bytes: the date layout's first 7 bytes, then microseconds BE32.</summary>
    public static byte[] EncodeTimestamp(DateTime d)
    {
        var v = new byte[11];
        Array.Copy(EncodeDate(d), v, 7);
        PutBE32(v, 7, Micro(d.Ticks));
        return v;
    }

    /// <summary>Timestamp-with-zone layout, 13 bytes: the timestamp layout, offset hours+20, offset minutes+60.</summary>
    public static byte[] EncodeTimestampTz(DateTimeOffset d)
    {
        var v = new byte[13];
        Array.Copy(EncodeTimestamp(d.DateTime), v, 11);
        v[11] = (byte)(d.Offset.Hours + 20);
        v[12] = (byte)(d.Offset.Minutes + 60);
        return v;
    }

    /// <summary>Time layout, 7 bytes: hour+1, minute+1, second+1, microseconds BE32.</summary>
    public static byte[] EncodeTime(TimeSpan t)
    {
        var v = new byte[7];
        v[0] = (byte)(t.Hours + 1);
        v[1] = (byte)(t.Minutes + 1);
        v[2] = (byte)(t.Seconds + 1);
        PutBE32(v, 3, Micro(t.Ticks));
        return v;
    }

    /// <summary>Time-with-zone layout, 9 bytes: the time layout, offset hours+20, offset minutes+60.</summary>
    public static byte[] EncodeTimeTz(TimeSpan t, TimeSpan offset)
    {
        var v = new byte[9];
        Array.Copy(EncodeTime(t), v, 7);
        v[7] = (byte)(offset.Hours + 20);
        v[8] = (byte)(offset.Minutes + 60);
        return v;
    }

    /// <summary>Day-to-second interval, 11 bytes: days BE32 +0x80000000, hours+60, minutes+60, seconds+60, microseconds BE32 +0x80000000.</summary>
    public static byte[] EncodeIntervalDts(TimeSpan t)
    {
        var v = new byte[11];
        PutBE32(v, 0, 0x8000_0000L + t.Days);
        v[4] = (byte)(t.Hours + 60);
        v[5] = (byte)(t.Minutes + 60);
        v[6] = (byte)(t.Seconds + 60);
        PutBE32(v, 7, 0x8000_0000L + t.Ticks / TicksPerMicrosecond % 1_000_000);
        return v;
    }

    /// <summary>Year-to-month interval, 5 bytes: years BE32 +0x80000000, months+60.</summary>
    public static byte[] EncodeIntervalYtm(int totalMonths)
    {
        var v = new byte[5];
        PutBE32(v, 0, 0x8000_0000L + totalMonths / 12);
        v[4] = (byte)(totalMonths % 12 + 60);
        return v;
    }

    public static byte[] EncodeBool(bool b) => new[] { b ? (byte)1 : (byte)0 };

    private static DateTime DecodeDateTimeParts(byte[] b, bool withMicro)
    {
        if (b.Length < 4) throw new OscarSqlException("22007", "invalid date encoding");
        int year = (b[0] - 100) * 100 + (b[1] - 100);
        int hour = b.Length > 4 ? b[4] - 1 : 0;
        int minute = b.Length > 5 ? b[5] - 1 : 0;
        int second = b.Length > 6 ? b[6] - 1 : 0;
        var dt = new DateTime(year, b[2], b[3], Math.Max(hour, 0), Math.Max(minute, 0), Math.Max(second, 0));
        if (withMicro && b.Length >= 11) dt = dt.AddTicks(GetBE32(b, 7) * TicksPerMicrosecond);
        return dt;
    }

    private static TimeSpan DecodeTimeParts(byte[] b)
    {
        if (b.Length < 3) throw new OscarSqlException("22007", "invalid time encoding");
        var t = new TimeSpan(b[0] - 1, b[1] - 1, b[2] - 1);
        if (b.Length >= 7) t += TimeSpan.FromTicks(GetBE32(b, 3) * TicksPerMicrosecond);
        return t;
    }

    private static TimeSpan Offset(byte hours, byte minutes) => new(hours - 20, minutes - 60, 0);

    #endregion

    #region Text forms (storage in SQLite and text rows)

    public static string FormatDate(DateTime d) =>
        d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", Inv) : FormatTimestamp(d);

    /// <summary>"yyyy-MM-dd HH:mm:ss", with ".ffffff" only when there are microseconds.</summary>
    public static string FormatTimestamp(DateTime d) =>
        d.ToString(Micro(d.Ticks) != 0 ? "yyyy-MM-dd HH:mm:ss.ffffff" : "yyyy-MM-dd HH:mm:ss", Inv);

    /// <summary>"HH:mm:ss", with ".ffffff" only when there are microseconds.</summary>
    public static string FormatTime(TimeSpan t) =>
        t.ToString(Micro(t.Ticks) != 0 ? @"hh\:mm\:ss\.ffffff" : @"hh\:mm\:ss", Inv);

    public static string FormatOffset(TimeSpan off)
    {
        var sign = off < TimeSpan.Zero ? "-" : "+";
        off = off.Duration();
        return sign + off.Hours.ToString("00", Inv) + ":" + off.Minutes.ToString("00", Inv);
    }

    /// <summary>Day-to-second interval as "[-]D HH:MM:SS[.ffffff]".</summary>
    public static string FormatInterval(TimeSpan t)
    {
        var sign = t < TimeSpan.Zero ? "-" : "";
        t = t.Duration();
        return sign + t.Days.ToString(Inv) + " " + FormatTime(new TimeSpan(t.Ticks % TimeSpan.TicksPerDay));
    }

    /// <summary>Year-to-month interval as "[-]Y-M".</summary>
    public static string FormatIntervalYtm(int totalMonths)
    {
        var sign = totalMonths < 0 ? "-" : "";
        totalMonths = Math.Abs(totalMonths);
        return sign + (totalMonths / 12).ToString(Inv) + "-" + (totalMonths % 12).ToString(Inv);
    }

    private static readonly Regex DateRe = new(
        @"^\s*(?<y>\d{1,4})-(?<M>\d{1,2})-(?<d>\d{1,2})(?:[ T]+(?<h>\d{1,2}):(?<m>\d{1,2})(?::(?<s>\d{1,2})(?:\.(?<f>\d{1,9}))?)?)?\s*(?<z>Z|[+-]\d{1,2}(?::?\d{2})?)?\s*$",
        RegexOptions.CultureInvariant);

    private static readonly Regex TimeRe = new(
        @"^\s*(?<h>\d{1,2}):(?<m>\d{1,2})(?::(?<s>\d{1,2})(?:\.(?<f>\d{1,9}))?)?\s*(?<z>Z|[+-]\d{1,2}(?::?\d{2})?)?\s*$",
        RegexOptions.CultureInvariant);

    private static readonly Regex IntervalRe = new(
        @"^\s*(?<neg>-)?\s*(?:(?<d>\d+)\s*(?:days?\s*)?(?:\s+|\.|$))?(?:(?<h>\d+):(?<m>\d+)(?::(?<s>\d+)(?:\.(?<f>\d{1,9}))?)?)?\s*$",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

    private static readonly Regex YtmRe = new(@"^\s*(?<neg>-)?\s*(?<y>\d+)-(?<m>\d+)\s*$", RegexOptions.CultureInvariant);

    private static long FractionTicks(Group g)
    {
        if (!g.Success) return 0;
        var f = g.Value.Length > 7 ? g.Value.Substring(0, 7) : g.Value.PadRight(7, '0');
        return long.Parse(f, Inv);
    }

    private static TimeSpan? ParseOffset(Group g)
    {
        if (!g.Success) return null;
        var z = g.Value;
        if (z == "Z") return TimeSpan.Zero;
        int sign = z[0] == '-' ? -1 : 1;
        var digits = z.Substring(1).Replace(":", "");
        int h, m = 0;
        if (digits.Length <= 2) h = int.Parse(digits, Inv);
        else { h = int.Parse(digits[..^2], Inv); m = int.Parse(digits[^2..], Inv); }
        return new TimeSpan(sign * h, sign * m, 0);
    }

    private static OscarSqlException BadValue(string type, object v) =>
        new("22007", $"invalid input syntax for type {type}: \"{Convert.ToString(v, Inv)}\"");

    /// <summary>Reads a stored date/timestamp text; the offset is null when the text has none.</summary>
    public static DateTime ParseDateTime(object v, out TimeSpan? offset)
    {
        offset = null;
        if (v is DateTime dt) return dt;
        if (v is DateTimeOffset dto) { offset = dto.Offset; return dto.DateTime; }
        var s = Convert.ToString(v, Inv) ?? "";
        var m = DateRe.Match(s);
        if (!m.Success) throw BadValue("timestamp", v);
        try
        {
            var d = new DateTime(int.Parse(m.Groups["y"].Value, Inv), int.Parse(m.Groups["M"].Value, Inv), int.Parse(m.Groups["d"].Value, Inv));
            if (m.Groups["h"].Success)
                d = d.Add(new TimeSpan(int.Parse(m.Groups["h"].Value, Inv), int.Parse(m.Groups["m"].Value, Inv),
                    m.Groups["s"].Success ? int.Parse(m.Groups["s"].Value, Inv) : 0));
            d = d.AddTicks(FractionTicks(m.Groups["f"]));
            offset = ParseOffset(m.Groups["z"]);
            return d;
        }
        catch (ArgumentException)
        {
            throw BadValue("timestamp", v);
        }
    }

    /// <summary>Reads a stored time text (a timestamp text gives its time of day).</summary>
    public static TimeSpan ParseTime(object v, out TimeSpan? offset)
    {
        offset = null;
        if (v is TimeSpan ts) return ts;
        var s = Convert.ToString(v, Inv) ?? "";
        var m = TimeRe.Match(s);
        if (!m.Success)
        {
            if (DateRe.IsMatch(s)) return ParseDateTime(v, out offset).TimeOfDay;
            throw BadValue("time", v);
        }
        var t = new TimeSpan(int.Parse(m.Groups["h"].Value, Inv), int.Parse(m.Groups["m"].Value, Inv),
            m.Groups["s"].Success ? int.Parse(m.Groups["s"].Value, Inv) : 0);
        offset = ParseOffset(m.Groups["z"]);
        return t + TimeSpan.FromTicks(FractionTicks(m.Groups["f"]));
    }

    /// <summary>Reads a stored day-to-second interval text ("[-]D HH:MM:SS[.f]", "HH:MM:SS", "D days ...", a TimeSpan text).</summary>
    public static TimeSpan ParseInterval(object v)
    {
        if (v is TimeSpan ts) return ts;
        if (v is long days) return TimeSpan.FromDays(days);
        var s = Convert.ToString(v, Inv) ?? "";
        var m = IntervalRe.Match(s);
        if (m.Success && (m.Groups["d"].Success || m.Groups["h"].Success))
        {
            var t = TimeSpan.Zero;
            if (m.Groups["d"].Success) t += TimeSpan.FromDays(long.Parse(m.Groups["d"].Value, Inv));
            if (m.Groups["h"].Success)
                t += new TimeSpan(int.Parse(m.Groups["h"].Value, Inv), int.Parse(m.Groups["m"].Value, Inv),
                    m.Groups["s"].Success ? int.Parse(m.Groups["s"].Value, Inv) : 0);
            t += TimeSpan.FromTicks(FractionTicks(m.Groups["f"]));
            return m.Groups["neg"].Success ? -t : t;
        }
        if (TimeSpan.TryParse(s, Inv, out var parsed)) return parsed;
        throw BadValue("interval", v);
    }

    /// <summary>Reads a stored year-to-month interval text ("[-]Y-M", or a number of months).</summary>
    public static int ParseIntervalYtm(object v)
    {
        if (v is long l) return (int)l;
        var s = Convert.ToString(v, Inv) ?? "";
        var m = YtmRe.Match(s);
        if (m.Success)
        {
            int months = int.Parse(m.Groups["y"].Value, Inv) * 12 + int.Parse(m.Groups["m"].Value, Inv);
            return m.Groups["neg"].Success ? -months : months;
        }
        if (int.TryParse(s, NumberStyles.Integer, Inv, out var n)) return n;
        throw BadValue("interval year to month", v);
    }

    #endregion

    #region SQLite values -> row values

    public static long ToLong(object v)
    {
        switch (v)
        {
            case long l: return l;
            case int i: return i;
            case double d: return (long)Math.Round(d, MidpointRounding.AwayFromZero);
            case bool b: return b ? 1 : 0;
            case string s:
                if (long.TryParse(s.Trim(), NumberStyles.Integer, Inv, out var r)) return r;
                if (double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var rd)) return (long)Math.Round(rd, MidpointRounding.AwayFromZero);
                break;
        }
        throw new OscarSqlException("22P02", $"invalid input syntax for type integer: \"{Convert.ToString(v, Inv)}\"");
    }

    public static double ToDouble(object v)
    {
        switch (v)
        {
            case long l: return l;
            case int i: return i;
            case double d: return d;
            case string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var r): return r;
        }
        throw new OscarSqlException("22P02", $"invalid input syntax for type double precision: \"{Convert.ToString(v, Inv)}\"");
    }

    public static bool ToBool(object v)
    {
        switch (v)
        {
            case long l: return l != 0;
            case double d: return d != 0;
            case bool b: return b;
            case string s:
                switch (s.Trim().ToLowerInvariant())
                {
                    case "t": case "true": case "y": case "yes": case "on": case "1": return true;
                    case "f": case "false": case "n": case "no": case "off": case "0": return false;
                }
                break;
        }
        throw new OscarSqlException("22P02", $"invalid input syntax for type boolean: \"{Convert.ToString(v, Inv)}\"");
    }

    public static string ToText(object v) => v switch
    {
        string s => s,
        double d => d.ToString("R", Inv),
        byte[] b => Encoding.UTF8.GetString(b),
        _ => Convert.ToString(v, Inv) ?? "",
    };

    /// <summary>numeric as invariant text, with the declared scale when there is one.</summary>
    public static string FormatNumeric(object v, int scale)
    {
        decimal dec;
        switch (v)
        {
            case long l: dec = l; break;
            case double d:
                try { dec = (decimal)d; }
                catch (OverflowException) { return d.ToString("R", Inv); }
                break;
            case string s when decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var p): dec = p; break;
            default: throw new OscarSqlException("22P02", $"invalid input syntax for type numeric: \"{Convert.ToString(v, Inv)}\"");
        }
        if (scale >= 0) return Math.Round(dec, scale, MidpointRounding.AwayFromZero).ToString("F" + scale, Inv);
        return dec.ToString(Inv);
    }

    private static string PadChar(string s, ColumnInfo col)
    {
        int n = col.Length;
        return col.Oid == Oid.BpChar && n > 0 && s.Length < n ? s.PadRight(n) : s;
    }

    private static byte[] ToBytes(object v) => v is byte[] b ? b : Encoding.UTF8.GetBytes(ToText(v));

    /// <summary>A value of a binary row (protocol >= 2) for the column's type; null for SQL NULL.</summary>
    public static byte[]? EncodeBinary(ColumnInfo col, object? v, Encoding enc)
    {
        if (v == null || v is DBNull) return null;
        TimeSpan? off;
        switch (col.Oid)
        {
            case Oid.Bool:
                return EncodeBool(ToBool(v));
            case Oid.Int2: case Oid.Int4: case Oid.Int8: case Oid.TinyInt:
                return EncodeNumber(ToLong(v));
            case Oid.Float4: case Oid.Float8:
                return EncodeNumber(ToDouble(v));
            case Oid.Numeric:
                return Encoding.ASCII.GetBytes(FormatNumeric(v, col.Scale));
            case Oid.Bytea: case Oid.Binary: case Oid.VarBinary: case Oid.Blob:
                return ToBytes(v);
            case Oid.Date:
                return EncodeDate(ParseDateTime(v, out _).Date);
            case Oid.Time:
                return EncodeTime(ParseTime(v, out _));
            case Oid.Timestamp:
                return EncodeTimestamp(ParseDateTime(v, out _));
            case Oid.TimestampTz:
                return Encoding.ASCII.GetBytes(FormatTimestampTzText(v));
            case Oid.TimeTz:
            {
                var t = ParseTime(v, out off);
                return EncodeTimeTz(t, off ?? TimeSpan.Zero);
            }
            case Oid.Interval: case Oid.IntervalDts:
                return EncodeIntervalDts(ParseInterval(v));
            case Oid.IntervalYtm:
                return EncodeIntervalYtm(ParseIntervalYtm(v));
            case Oid.Bit: case Oid.VarBit:
                return Encoding.ASCII.GetBytes(ToText(v));
            default:
                return EncodeStringValue(PadChar(ToText(v), col), enc);
        }
    }

    private static string FormatTimestampTzText(object v)
    {
        var d = ParseDateTime(v, out var off);
        return d.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv) + FormatOffset(off ?? TimeSpan.Zero);
    }

    /// <summary>A value of a text row (protocol 1) for the column's type; null for SQL NULL.</summary>
    public static string? EncodeText(ColumnInfo col, object? v)
    {
        if (v == null || v is DBNull) return null;
        TimeSpan? off;
        switch (col.Oid)
        {
            case Oid.Bool:
                return ToBool(v) ? "t" : "f";
            case Oid.Int2: case Oid.Int4: case Oid.Int8: case Oid.TinyInt:
                return ToLong(v).ToString(Inv);
            case Oid.Float4: case Oid.Float8:
                return ToDouble(v).ToString("R", Inv);
            case Oid.Numeric:
                return FormatNumeric(v, col.Scale);
            case Oid.Bytea: case Oid.Binary: case Oid.VarBinary: case Oid.Blob:
                return "\\x" + Convert.ToHexString(ToBytes(v)).ToLowerInvariant();
            case Oid.Date:
                return ParseDateTime(v, out _).ToString("yyyy-MM-dd", Inv);
            case Oid.Time:
                return ParseTime(v, out _).ToString(@"hh\:mm\:ss\.ffffff", Inv);
            case Oid.Timestamp:
                return ParseDateTime(v, out _).ToString("yyyy-MM-dd HH:mm:ss.ffffff", Inv);
            case Oid.TimestampTz:
                return FormatTimestampTzText(v);
            case Oid.TimeTz:
            {
                var t = ParseTime(v, out off);
                return t.ToString(@"hh\:mm\:ss\.ffffff", Inv) + FormatOffset(off ?? TimeSpan.Zero);
            }
            case Oid.Interval: case Oid.IntervalDts:
                return FormatInterval(ParseInterval(v));
            case Oid.IntervalYtm:
                return FormatIntervalYtm(ParseIntervalYtm(v));
            default:
                return PadChar(ToText(v), col);
        }
    }

    #endregion

    #region Bind values -> SQLite values

    /// <summary>
    /// Decodes one bind value by its OscarType code into what SQLite stores: long/double for
    /// numbers, 0/1 for booleans, text for strings, dates, times, timestamps and intervals.
    /// </summary>
    public static object? DecodeBind(int bindType, byte[]? b, Encoding enc)
    {
        if (b == null) return null;
        switch (bindType)
        {
            case BindType.Integer:
                return DecodeNumber(b);
            case BindType.VarChar:
                return DecodeString(b, enc);
            case BindType.Date:
                return FormatDate(DecodeDateTimeParts(b, false));
            case BindType.Time:
                return FormatTime(DecodeTimeParts(b));
            case BindType.TimeTz:
            {
                var t = DecodeTimeParts(b);
                var off = b.Length >= 9 ? Offset(b[7], b[8]) : TimeSpan.Zero;
                return FormatTime(t) + FormatOffset(off);
            }
            case BindType.Timestamp:
                return FormatTimestamp(DecodeDateTimeParts(b, true));
            case BindType.TimestampTz:
            {
                var d = DecodeDateTimeParts(b, true);
                var off = b.Length >= 13 ? Offset(b[11], b[12]) : TimeSpan.Zero;
                return FormatTimestamp(d) + FormatOffset(off);
            }
            case BindType.IntervalYtm:
            {
                if (b.Length < 5) throw new OscarSqlException("22007", "invalid interval encoding");
                long years = GetBE32(b, 0) - 0x8000_0000L;
                int months = b[4] - 60;
                return FormatIntervalYtm((int)(years * 12 + months));
            }
            case BindType.IntervalDts:
            {
                if (b.Length < 11) throw new OscarSqlException("22007", "invalid interval encoding");
                long days = GetBE32(b, 0) - 0x8000_0000L;
                var t = TimeSpan.FromDays(days) + new TimeSpan(b[4] - 60, b[5] - 60, b[6] - 60)
                        + TimeSpan.FromTicks((GetBE32(b, 7) - 0x8000_0000L) * TicksPerMicrosecond);
                return FormatInterval(t);
            }
            case BindType.Boolean:
                return b.Length > 0 && b[0] != 0 ? 1L : 0L;
            default:
                return b;
        }
    }

    #endregion

    #region Row ids

    /// <summary>
    /// Inverse of TypeConverterV2.convertByteToRowid: a flag byte whose bit i (i = 0..7) says
    /// that byte i of the 8-byte big-endian value follows; zero bytes are left out.
    /// </summary>
    public static byte[] EncodeRowid(long value)
    {
        var bytes = new List<byte>(9) { 0 };
        int flag = 0;
        for (int i = 0; i < 8; i++)
        {
            byte b = (byte)((ulong)value >> (8 * (7 - i)));
            if (b != 0)
            {
                flag |= 1 << i;
                bytes.Add(b);
            }
        }
        bytes[0] = (byte)flag;
        return bytes.ToArray();
    }

    #endregion
}

// Stand-in for a customer's SQL Server: PostgreSQL result sets written as TDS COLMETADATA and ROW
// tokens, with the SQL Server types the callers' readers read (GetString, GetBoolean, GetByte,
// GetInt32, GetValue).
using System.Buffers.Binary;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;
using Npgsql;

namespace SyviRa.Stubs.SqlServer;

internal static class ResultWriter
{
    private enum Kind { NVarChar, TinyInt, SmallInt, Int, BigInt, Bit, Decimal, Real, Float, DateTime2, Date, VarBinary, Guid }

    /// <summary>
    /// The SQL Server type of a PostgreSQL column. PostgreSQL has no one-byte integer: its one-byte
    /// "char" type is served as tinyint. Types without a case go out as nvarchar text.
    /// </summary>
    private static Kind KindOf(NpgsqlDataReader reader, int index) => reader.GetFieldType(index) switch
    {
        var t when t == typeof(char) => Kind.TinyInt,
        var t when t == typeof(short) => Kind.SmallInt,
        var t when t == typeof(int) => Kind.Int,
        var t when t == typeof(long) => Kind.BigInt,
        var t when t == typeof(bool) => Kind.Bit,
        var t when t == typeof(decimal) => Kind.Decimal,
        var t when t == typeof(float) => Kind.Real,
        var t when t == typeof(double) => Kind.Float,
        var t when t == typeof(DateTime) => Kind.DateTime2,
        var t when t == typeof(DateOnly) => Kind.Date,
        var t when t == typeof(byte[]) => Kind.VarBinary,
        var t when t == typeof(Guid) => Kind.Guid,
        _ => Kind.NVarChar,
    };

    /// <summary>Writes the current result set (COLMETADATA, then one ROW per row) and returns its row count.</summary>
    public static async Task<long> WriteAsync(TokenWriter writer, NpgsqlDataReader reader, CancellationToken ct)
    {
        var kinds = Enumerable.Range(0, reader.FieldCount).Select(index => KindOf(reader, index)).ToArray();
        // The rows are read first: a decimal column's scale is fixed in the metadata, and an
        // unconstrained PostgreSQL numeric only shows it in its values.
        var rows = new List<object?[]>();
        while (await reader.ReadAsync(ct))
        {
            var row = new object?[kinds.Length];
            for (var index = 0; index < kinds.Length; index++)
                row[index] = await reader.IsDBNullAsync(index, ct) ? null : reader.GetValue(index);
            rows.Add(row);
        }
        var scales = kinds.Select((kind, index) => kind == Kind.Decimal
            ? rows.Select(row => row[index] is decimal value ? (int)value.Scale : 0).DefaultIfEmpty(0).Max() : 0).ToArray();

        writer.Byte(0x81).UShort(kinds.Length);
        for (var index = 0; index < kinds.Length; index++)
        {
            writer.Int(0).UShort(0x0001); // user type, flags: nullable
            _ = kinds[index] switch
            {
                Kind.NVarChar => writer.Byte(0xE7).UShort(0xFFFF).Bytes(Tds.Collation),
                Kind.VarBinary => writer.Byte(0xA5).UShort(0xFFFF),
                Kind.TinyInt => writer.Byte(0x26).Byte(1),
                Kind.SmallInt => writer.Byte(0x26).Byte(2),
                Kind.Int => writer.Byte(0x26).Byte(4),
                Kind.BigInt => writer.Byte(0x26).Byte(8),
                Kind.Bit => writer.Byte(0x68).Byte(1),
                Kind.Decimal => writer.Byte(0x6A).Byte(17).Byte(38).Byte((byte)scales[index]),
                Kind.Real => writer.Byte(0x6D).Byte(4),
                Kind.Float => writer.Byte(0x6D).Byte(8),
                Kind.DateTime2 => writer.Byte(0x2A).Byte(7),
                Kind.Date => writer.Byte(0x28),
                _ => writer.Byte(0x24).Byte(16),
            };
            writer.BVarChar(reader.GetName(index));
        }

        foreach (var row in rows)
        {
            writer.Byte(0xD1);
            for (var index = 0; index < kinds.Length; index++)
                WriteValue(writer, kinds[index], scales[index], row[index]);
        }
        return rows.Count;
    }

    private static void WriteValue(TokenWriter writer, Kind kind, int scale, object? value)
    {
        if (kind is Kind.NVarChar or Kind.VarBinary)
        {
            // nvarchar(max) and varbinary(max) values go as one chunk of a PLP value.
            if (value is null) { writer.Long(-1); return; }
            var bytes = kind == Kind.VarBinary ? (byte[])value
                : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
            writer.Long(bytes.Length);
            if (bytes.Length > 0) writer.Int(bytes.Length).Bytes(bytes);
            writer.Int(0);
            return;
        }
        if (value is null) { writer.Byte(0); return; }
        Span<byte> buffer = stackalloc byte[16];
        switch (kind)
        {
            case Kind.TinyInt: writer.Byte(1).Byte((byte)(char)value); break;
            case Kind.SmallInt: writer.Byte(2).Bytes(BitConverter.GetBytes((short)value)); break;
            case Kind.Int: writer.Byte(4).Int((int)value); break;
            case Kind.BigInt: writer.Byte(8).Long((long)value); break;
            case Kind.Bit: writer.Byte(1).Byte((bool)value ? (byte)1 : (byte)0); break;
            case Kind.Real: writer.Byte(4).Bytes(BitConverter.GetBytes((float)value)); break;
            case Kind.Float: writer.Byte(8).Bytes(BitConverter.GetBytes((double)value)); break;
            case Kind.Decimal:
            {
                var number = SqlDecimal.ConvertToPrecScale(new SqlDecimal((decimal)value), 38, scale);
                writer.Byte(17).Byte(number.IsPositive ? (byte)1 : (byte)0);
                foreach (var word in number.Data) writer.Int(word);
                break;
            }
            case Kind.DateTime2:
            {
                // 100 ns units since midnight in 5 bytes, then days since 0001-01-01 in 3
                var date = (DateTime)value;
                BinaryPrimitives.WriteInt64LittleEndian(buffer, date.TimeOfDay.Ticks);
                writer.Byte(8).Bytes(buffer[..5]);
                BinaryPrimitives.WriteInt32LittleEndian(buffer, (int)(date.Date.Ticks / TimeSpan.TicksPerDay));
                writer.Bytes(buffer[..3]);
                break;
            }
            case Kind.Date:
                BinaryPrimitives.WriteInt32LittleEndian(buffer, ((DateOnly)value).DayNumber);
                writer.Byte(3).Bytes(buffer[..3]);
                break;
            default: writer.Byte(16).Bytes(((Guid)value).ToByteArray()); break;
        }
    }
}

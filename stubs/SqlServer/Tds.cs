// Stand-in for a customer's SQL Server: the TDS wire pieces (packets, the TLS handshake carried in
// PRELOGIN packets, the tokens written back and the values read from RPC parameters), as
// Microsoft.Data.SqlClient sends and reads them.
using System.Buffers.Binary;
using System.Data.SqlTypes;
using System.Text;

namespace SyviRa.Stubs.SqlServer;

internal static class Tds
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, TransactionManager = 0x0E,
        Login7 = 0x10, PreLogin = 0x12;
    /// <summary>Outgoing packets stay at this size, the one the login hands back as the packet size.</summary>
    public const int PacketSize = 4096;
    /// <summary>Latin1_General CI AS (LCID 0x0409), the collation of every nvarchar written.</summary>
    public static readonly byte[] Collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    /// <summary>Reads one message (packets up to the one marked end of message): its type and payload.</summary>
    public static async Task<(byte Type, byte[] Payload)?> ReadMessageAsync(Stream stream, CancellationToken ct)
    {
        var header = new byte[8];
        using var payload = new MemoryStream();
        byte type;
        while (true)
        {
            try { await stream.ReadExactlyAsync(header, ct); }
            catch (EndOfStreamException) { return null; }
            type = header[0];
            var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
            await stream.ReadExactlyAsync(body, ct);
            payload.Write(body);
            if ((header[1] & 0x01) != 0) return (type, payload.ToArray());
        }
    }

    /// <summary>Writes a message as packets of at most <see cref="PacketSize"/> bytes, the last marked end of message.</summary>
    public static async Task WriteMessageAsync(Stream stream, byte type, ReadOnlyMemory<byte> payload, CancellationToken ct)
    {
        byte id = 1;
        do
        {
            var part = payload[..Math.Min(payload.Length, PacketSize - 8)];
            payload = payload[part.Length..];
            var packet = new byte[part.Length + 8];
            packet[0] = type;
            packet[1] = (byte)(payload.IsEmpty ? 0x01 : 0x00);
            BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(2), (ushort)packet.Length);
            packet[6] = id++;
            part.CopyTo(packet.AsMemory(8));
            await stream.WriteAsync(packet, ct);
        } while (!payload.IsEmpty);
        await stream.FlushAsync(ct);
    }
}

/// <summary>
/// The transport under the server's SslStream: during the handshake each TLS record travels inside
/// PRELOGIN packets; once the handshake is done the TLS records go bare over the socket.
/// </summary>
internal sealed class PreLoginTlsStream(Stream inner) : Stream
{
    private int packetLeft;
    public bool HandshakeDone { get; set; }

    public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
    {
        if (HandshakeDone) return await inner.ReadAsync(buffer, ct);
        if (packetLeft == 0)
        {
            var header = new byte[8];
            await inner.ReadExactlyAsync(header, ct);
            packetLeft = BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8;
        }
        var read = await inner.ReadAsync(buffer[..Math.Min(buffer.Length, packetLeft)], ct);
        packetLeft -= read;
        return read;
    }

    public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken ct = default)
    {
        if (HandshakeDone) await inner.WriteAsync(buffer, ct);
        else await Tds.WriteMessageAsync(inner, Tds.PreLogin, buffer, ct);
    }

    public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct) =>
        ReadAsync(buffer.AsMemory(offset, count), ct).AsTask();
    public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken ct) =>
        WriteAsync(buffer.AsMemory(offset, count), ct).AsTask();
    public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count).GetAwaiter().GetResult();
    public override void Write(byte[] buffer, int offset, int count) => WriteAsync(buffer, offset, count).GetAwaiter().GetResult();
    public override Task FlushAsync(CancellationToken ct) => inner.FlushAsync(ct);
    public override void Flush() => inner.Flush();
    public override bool CanRead => true;
    public override bool CanWrite => true;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
}

/// <summary>Reads the little-endian fields of a request payload.</summary>
internal sealed class PayloadReader(byte[] data, int position = 0)
{
    public int Position { get; set; } = position;
    public bool AtEnd => Position >= data.Length;
    public byte Byte() => data[Position++];
    public ushort UShort() { var v = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(Position)); Position += 2; return v; }
    public uint UInt() { var v = BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position)); Position += 4; return v; }
    public ulong ULong() { var v = BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(Position)); Position += 8; return v; }
    public byte[] Bytes(int count) { var v = data.AsSpan(Position, count).ToArray(); Position += count; return v; }
    public string Chars(int count) => Encoding.Unicode.GetString(Bytes(count * 2));
    public string BVarChar() => Chars(Byte());
    /// <summary>Skips ALL_HEADERS (the transaction descriptor a request carries).</summary>
    public void SkipAllHeaders() => Position += (int)BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(Position));

    /// <summary>A partially length-prefixed value: total length, then chunks up to an empty one; null for the null mark.</summary>
    public byte[]? Plp()
    {
        if (ULong() == ulong.MaxValue) return null;
        using var value = new MemoryStream();
        for (var chunk = UInt(); chunk != 0; chunk = UInt()) value.Write(Bytes((int)chunk));
        return value.ToArray();
    }

    /// <summary>
    /// One RPC parameter value after its TYPE_INFO: the types SqlClient sends for these callers
    /// (int/bigint, bit, decimal, float, datetime/datetime2/date, uniqueidentifier, nvarchar/varchar, varbinary).
    /// </summary>
    public object? Value()
    {
        var type = Byte();
        switch (type)
        {
            case 0x26 or 0x68 or 0x6D or 0x6F or 0x24: // INTN, BITN, FLTN, DATETIMN, GUID: max length, then length-prefixed
            {
                Byte();
                var length = Byte();
                if (length == 0) return null;
                var bytes = Bytes(length);
                return type switch
                {
                    0x26 => length switch
                    {
                        1 => bytes[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(bytes),
                        4 => BinaryPrimitives.ReadInt32LittleEndian(bytes), _ => (object)BinaryPrimitives.ReadInt64LittleEndian(bytes),
                    },
                    0x68 => bytes[0] != 0,
                    0x6D => length == 4 ? BinaryPrimitives.ReadSingleLittleEndian(bytes) : BinaryPrimitives.ReadDoubleLittleEndian(bytes),
                    0x24 => new Guid(bytes),
                    // datetime: days since 1900-01-01 and 1/300 seconds; smalldatetime: days and minutes
                    _ => length == 8
                        ? new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(bytes))
                            .AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(4)) * (TimeSpan.TicksPerSecond / 300.0)))
                        : new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(bytes)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(2))),
                };
            }
            case 0x6A or 0x6C: // DECIMALN, NUMERICN: max length, precision, scale; sign byte then the integer
            {
                Byte();
                var precision = Byte();
                var scale = Byte();
                var length = Byte();
                if (length == 0) return null;
                var positive = Byte() == 1;
                var magnitude = Bytes(length - 1);
                var words = new int[4];
                for (var i = 0; i < magnitude.Length / 4; i++) words[i] = BinaryPrimitives.ReadInt32LittleEndian(magnitude.AsSpan(i * 4));
                return new SqlDecimal(precision, scale, positive, words).Value;
            }
            case 0x2A or 0x28: // DATETIME2N (scale), DATEN
            {
                var scale = type == 0x2A ? Byte() : 0;
                var length = Byte();
                if (length == 0) return null;
                var bytes = Bytes(length);
                var timeLength = length - 3;
                ulong time = 0;
                for (var i = timeLength - 1; i >= 0; i--) time = time << 8 | bytes[i];
                var days = bytes[timeLength] | bytes[timeLength + 1] << 8 | bytes[timeLength + 2] << 16;
                var date = DateTime.MinValue.AddDays(days);
                return type == 0x28 ? date : date.AddTicks((long)time * (long)Math.Pow(10, 7 - scale));
            }
            case 0xE7 or 0xEF or 0xA7 or 0xAF or 0xA5 or 0xAD: // n/var/char with collation, var/binary
            {
                var max = UShort();
                var text = type is 0xE7 or 0xEF or 0xA7 or 0xAF;
                if (text) Bytes(5);
                byte[]? bytes;
                if (max == 0xFFFF) bytes = Plp();
                else
                {
                    var length = UShort();
                    bytes = length == 0xFFFF ? null : Bytes(length);
                }
                if (bytes is null) return null;
                return type switch
                {
                    0xE7 or 0xEF => Encoding.Unicode.GetString(bytes),
                    0xA7 or 0xAF => Encoding.Latin1.GetString(bytes),
                    _ => bytes,
                };
            }
            default:
                throw new NotSupportedException($"Parameter type 0x{type:X2} is not handled by the stand-in.");
        }
    }
}

/// <summary>Builds the token stream of a reply.</summary>
internal sealed class TokenWriter
{
    private readonly MemoryStream buffer = new();
    public ReadOnlyMemory<byte> Payload => buffer.GetBuffer().AsMemory(0, (int)buffer.Length);

    public TokenWriter Byte(byte value) { buffer.WriteByte(value); return this; }
    public TokenWriter Bytes(ReadOnlySpan<byte> value) { buffer.Write(value); return this; }
    public TokenWriter UShort(int value) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)value); return Bytes(b); }
    public TokenWriter Int(int value) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, value); return Bytes(b); }
    public TokenWriter Long(long value) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, value); return Bytes(b); }
    public TokenWriter BVarChar(string value) => Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));
    public TokenWriter UsVarChar(string value) => UShort(value.Length).Bytes(Encoding.Unicode.GetBytes(value));

    /// <summary>ENVCHANGE with two B_VARCHAR values (database, packet size).</summary>
    public TokenWriter EnvChange(byte type, string newValue, string oldValue) =>
        Byte(0xE3).UShort(3 + 2 * (newValue.Length + oldValue.Length)).Byte(type).BVarChar(newValue).BVarChar(oldValue);

    /// <summary>ENVCHANGE with two B_VARBYTE values (collation, transaction begin/commit/rollback).</summary>
    public TokenWriter EnvChange(byte type, ReadOnlySpan<byte> newValue, ReadOnlySpan<byte> oldValue) =>
        Byte(0xE3).UShort(3 + newValue.Length + oldValue.Length).Byte(type)
            .Byte((byte)newValue.Length).Bytes(newValue).Byte((byte)oldValue.Length).Bytes(oldValue);

    public TokenWriter LoginAck(string program, int major) =>
        Byte(0xAD).UShort(1 + 4 + 1 + 2 * program.Length + 4).Byte(1)
            .Bytes([0x74, 0x00, 0x00, 0x04]) // TDS 7.4
            .BVarChar(program).Bytes([(byte)major, 0, 0x03, 0xE8]); // version major.0.1000

    public TokenWriter Error(int number, byte severity, string message, string server)
    {
        Byte(0xAA).UShort(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * server.Length + 1 + 4);
        return Int(number).Byte(1).Byte(severity).UsVarChar(message).BVarChar(server).BVarChar("").Int(1);
    }

    /// <summary>DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).</summary>
    public TokenWriter Done(byte token, int status, int command, long count) => Byte(token).UShort(status).UShort(command).Long(count);

    public TokenWriter ReturnStatus(int value) => Byte(0x79).Int(value);
}

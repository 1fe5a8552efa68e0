/*
 * Reads and writes the binary layout of trace events. Strings are stored as an Int32 length
 * followed by UTF-8 bytes, and versions as three Int32 values. TraceEvent writes an Int64
 * timestamp, an Int32 event type and then four strings, and ReadFrom reads them back in that same
 * order.
 */
using System.Text;

namespace LordaLin.Imms.Diagnostics;

internal static class BinaryFormatter
{
    internal static void WriteString(BinaryWriter writer, string? value)
    {
        // Null and empty are both written as length 0, which ReadString turns into null, so an
        // empty string comes back as null.
        if (!string.IsNullOrEmpty(value))
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        else
        {
            writer.Write(0);
        }
    }

    internal static string? ReadString(BinaryReader reader)
    {
        var length = reader.ReadInt32();

        return length <= 0
                   ? null
                   : Encoding.UTF8.GetString(reader.ReadBytes(length));
    }

    /// <summary>
    /// Build is not written. Version(1,0,0,0) is written as 1, 0, 0.
    /// </summary>
    internal static void WriteVersion(BinaryWriter writer, Version version)
    {
        writer.Write(version.Major);
        writer.Write(version.Minor);
        writer.Write(version.Revision);
    }

    internal static Version ReadVersion(BinaryReader reader)
    {
        // Components are clamped at 0 because an unset component is -1. Version(1,0) writes
        // Revision -1, which reads back as 1.0.0.0.
        return new(Math.Max(reader.ReadInt32(), 0), Math.Max(reader.ReadInt32(), 0), 0, Math.Max(reader.ReadInt32(), 0));
    }
}

public sealed class TraceEvent(long timestamp, TraceEventType eventType, string sourceType, string sourceId, string? value = null,
                               string? callSite = null)
{
    public void WriteTo(BinaryWriter writer)
    {
        if (writer is null) throw new ArgumentNullException(nameof(writer));

        writer.Write(this.Timestamp);
        writer.Write((int)this.EventType);
        BinaryFormatter.WriteString(writer, this.SourceType);
        BinaryFormatter.WriteString(writer, this.SourceId);
        BinaryFormatter.WriteString(writer, this.Value);
        BinaryFormatter.WriteString(writer, this.CallSite);
    }

    public static TraceEvent ReadFrom(BinaryReader reader)
    {
        if (reader is null) throw new ArgumentNullException(nameof(reader));

        // C# evaluates arguments left to right, so the fields are read in the order WriteTo wrote
        // them. An empty SourceType or SourceId comes back as null despite the null-forgiving
        // operator.
        return new(reader.ReadInt64(), (TraceEventType)reader.ReadInt32(), BinaryFormatter.ReadString(reader)!,
                   BinaryFormatter.ReadString(reader)!, BinaryFormatter.ReadString(reader), BinaryFormatter.ReadString(reader));
    }

    public long Timestamp { get; } = timestamp;

    public TraceEventType EventType { get; } = eventType;

    public string SourceType { get; } = sourceType;

    public string SourceId { get; } = sourceId;

    public string? Value { get; } = value;

    public string? CallSite { get; } = callSite;
}

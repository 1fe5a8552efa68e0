using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Dates on the wire are Unix epoch milliseconds. They are read into local time, as
/// SRCreateResponseClient reads them; a string is taken as a number of milliseconds or as a
/// round-trip date text.
/// </summary>
internal sealed class EpochDateTimeConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Number)
            return FromEpochMilliseconds(reader.GetInt64());

        string? text = reader.GetString();
        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long milliseconds))
            return FromEpochMilliseconds(milliseconds);
        if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value))
            return value;
        throw new JsonException($"Not a date: '{text}'");
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        writer.WriteNumberValue(JsonDtoSerializer.ToEpochMilliseconds(value));
    }

    private static DateTime FromEpochMilliseconds(long milliseconds) =>
        DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).ToLocalTime().DateTime;
}

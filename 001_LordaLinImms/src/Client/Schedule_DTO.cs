/*
 * Recurrence schedule with start and end dates, a maximum occurrence count, minute of day, pattern
 * and recurrence type. It implements IClassCode directly.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Schedule_DTO : IClassCode
{
    [JsonPropertyName("daysPattern")]
    public string DaysPattern { get; set; }

    [JsonPropertyName("endDate")]
    public DateTime? EndDate { get; set; }

    [JsonPropertyName("maxOccurrences")]
    public int? MaxOccurrences { get; set; }

    [JsonPropertyName("minuteOfDay")]
    public int? MinuteOfDay { get; set; }

    /// <summary>
    /// System.Text.Json reads and writes a byte array as a single Base64 string, not as a JSON
    /// array of numbers.
    /// </summary>
    [JsonPropertyName("pattern")]
    public byte[] Pattern { get; set; }

    [JsonPropertyName("recurrenceType")]
    public RecurrenceType? RecurrenceType { get; set; }

    [JsonPropertyName("startDate")]
    public DateTime? StartDate { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "1055472bd06ba3475e087c74ba41f800";
}

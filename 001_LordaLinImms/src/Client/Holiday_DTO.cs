using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a Holiday
/// </summary>
public class Holiday_DTO : EntityWithId_DTO
{
    #region Data Properties
    /// <summary>
    /// Calendar property
    /// </summary>
    [JsonPropertyName("calendar")]
    public WorkCalendar_DTO? Calendar { get; set; }
    /// <summary>
    /// Description property
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }
    /// <summary>
    /// HolidayDay property
    /// </summary>
    [JsonPropertyName("holidayDay")]
    public int HolidayDay { get; set; }
    /// <summary>
    /// HolidayMinutesEnd property
    /// </summary>
    [JsonPropertyName("holidayMinutesEnd")]
    public int HolidayMinutesEnd { get; set; }
    /// <summary>
    /// HolidayMinutesStart property
    /// </summary>
    [JsonPropertyName("holidayMinutesStart")]
    public int HolidayMinutesStart { get; set; }
    /// <summary>
    /// HolidayMonth property
    /// </summary>
    [JsonPropertyName("holidayMonth")]
    public int HolidayMonth { get; set; }
    /// <summary>
    /// HolidayYear property
    /// </summary>
    [JsonPropertyName("holidayYear")]
    public int HolidayYear { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "369a41edb3a74d1ee22eec9e0e257e2c";
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a InitialDeviceIssue
/// </summary>
public class InitialDeviceIssue_DTO : DeviceIssueBase_DTO
{
    #region Data Properties
    /// <summary>
    /// Cause property
    /// </summary>
    [JsonPropertyName("cause")]
    public ProblemCause_DTO? Cause { get; set; }
    /// <summary>
    /// DeviceIssue property
    /// </summary>
    [JsonPropertyName("deviceIssue")]
    public DeviceIssue_DTO? DeviceIssue { get; set; }
    /// <summary>
    /// Resolution property
    /// </summary>
    [JsonPropertyName("resolution")]
    public Resolution_DTO? Resolution { get; set; }
    /// <summary>
    /// Symptoms property
    /// </summary>
    [JsonPropertyName("symptoms")]
    public ICollection<SRInitialSymptom_DTO>? Symptoms { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "3ad8644b31634f6edbefb58e8ec41964";
}

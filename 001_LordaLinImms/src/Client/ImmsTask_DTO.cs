using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a ImmsTask
/// </summary>
public class ImmsTask_DTO : Task_DTO
{
    #region Data Properties
    /// <summary>
    /// Activities property
    /// </summary>
    [JsonPropertyName("activities")]
    public ICollection<Activity_DTO>? Activities { get; set; }
    /// <summary>
    /// Asset property
    /// </summary>
    [JsonPropertyName("asset")]
    public Asset_DTO? Asset { get; set; }
    /// <summary>
    /// Comment property
    /// </summary>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }
    /// <summary>
    /// Device property
    /// </summary>
    [JsonPropertyName("device")]
    public Device_DTO? Device { get; set; }
    /// <summary>
    /// DeviceBuildId property
    /// </summary>
    [JsonPropertyName("deviceBuildId")]
    public int DeviceBuildId { get; set; }
    /// <summary>
    /// FollowupSR property
    /// </summary>
    [JsonPropertyName("followupSR")]
    public SR_DTO? FollowupSR { get; set; }
    /// <summary>
    /// Location property
    /// </summary>
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }
    /// <summary>
    /// ReferencedModelVersion property
    /// </summary>
    [JsonPropertyName("referencedModelVersion")]
    public int? ReferencedModelVersion { get; set; }
    /// <summary>
    /// Sr property
    /// </summary>
    [JsonPropertyName("sr")]
    public SR_DTO? Sr { get; set; }
    /// <summary>
    /// Wts property
    /// </summary>
    [JsonPropertyName("wts")]
    public ICollection<TaskWT_DTO>? Wts { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "8d9c2cfb3b5823321c85f02354588d73";
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a ImmsEntityUpdate
/// </summary>
public class ImmsEntityUpdate_DTO : EntityUpdateWithState_DTO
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
    /// AutoProcessor property
    /// </summary>
    [JsonPropertyName("autoProcessor")]
    public AutoProcessor_DTO? AutoProcessor { get; set; }
    /// <summary>
    /// BillableLaborEntries property
    /// </summary>
    [JsonPropertyName("billableLaborEntries")]
    public ICollection<BillableLabor_DTO>? BillableLaborEntries { get; set; }
    /// <summary>
    /// Device property
    /// </summary>
    [JsonPropertyName("device")]
    public Device_DTO? Device { get; set; }
    /// <summary>
    /// DeviceBuildId property
    /// </summary>
    [JsonPropertyName("deviceBuildId")]
    public int? DeviceBuildId { get; set; }
    /// <summary>
    /// FormData property
    /// </summary>
    [JsonPropertyName("formData")]
    public WorkFormData_DTO? FormData { get; set; }
    /// <summary>
    /// Invoice property
    /// </summary>
    [JsonPropertyName("invoice")]
    public Invoice_DTO? Invoice { get; set; }
    /// <summary>
    /// Location property
    /// </summary>
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }
    /// <summary>
    /// MaterialUsages property
    /// </summary>
    [JsonPropertyName("materialUsages")]
    public ICollection<MaterialUsage_DTO>? MaterialUsages { get; set; }
    /// <summary>
    /// MiscellaneousUsages property
    /// </summary>
    [JsonPropertyName("miscellaneousUsages")]
    public ICollection<MiscellaneousUsage_DTO>? MiscellaneousUsages { get; set; }
    /// <summary>
    /// Priority property
    /// </summary>
    [JsonPropertyName("priority")]
    public Priority_DTO? Priority { get; set; }
    /// <summary>
    /// Sr property
    /// </summary>
    [JsonPropertyName("sr")]
    public SR_DTO? Sr { get; set; }
    /// <summary>
    /// Task property
    /// </summary>
    [JsonPropertyName("task")]
    public ImmsTask_DTO? Task { get; set; }
    /// <summary>
    /// TriggerUpdate property
    /// </summary>
    [JsonPropertyName("triggerUpdate")]
    public EntityUpdate_DTO? TriggerUpdate { get; set; }
    /// <summary>
    /// Type property
    /// </summary>
    [JsonPropertyName("type")]
    public EntityUpdateType? Type { get; set; }
    /// <summary>
    /// Wt property
    /// </summary>
    [JsonPropertyName("wt")]
    public WT_DTO? Wt { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "c4dbdecc28eedbd10f78b5ca6dce17f5";
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a InstanceSetting
/// </summary>
public  class InstanceSetting_MDTO : IClassCode, IModelId, IHasId
{
    #region Data Properties
    /// <summary>
    /// AllowGeolocation property
    /// </summary>
    [JsonPropertyName("allowGeolocation")]
    public bool? AllowGeolocation { get; set; }
    /// <summary>
    /// AllowJobNumbers property
    /// </summary>
    [JsonPropertyName("allowJobNumbers")]
    public bool? AllowJobNumbers { get; set; }
    /// <summary>
    /// AllowSrDescription property
    /// </summary>
    [JsonPropertyName("allowSrDescription")]
    public bool? AllowSrDescription { get; set; }
    /// <summary>
    /// AssetModelLifetimeServiceHours property
    /// </summary>
    [JsonPropertyName("assetModelLifetimeServiceHours")]
    public int? AssetModelLifetimeServiceHours { get; set; }
    /// <summary>
    /// AssetModelLifetimeUsefulHours property
    /// </summary>
    [JsonPropertyName("assetModelLifetimeUsefulHours")]
    public int? AssetModelLifetimeUsefulHours { get; set; }
    /// <summary>
    /// AssetSetting property
    /// </summary>
    [JsonPropertyName("assetSetting")]
    public InstanceSettingAssetSetting_MDTO? AssetSetting { get; set; }
    /// <summary>
    /// AutodeskClientId property
    /// </summary>
    [JsonPropertyName("autodeskClientId")]
    public string? AutodeskClientId { get; set; }
    /// <summary>
    /// DeviceSetting property
    /// </summary>
    [JsonPropertyName("deviceSetting")]
    public InstanceSettingDeviceSetting_MDTO? DeviceSetting { get; set; }
    /// <summary>
    /// FeedbackSetting property
    /// </summary>
    [JsonPropertyName("feedbackSetting")]
    public InstanceSettingFeedbackSetting_MDTO? FeedbackSetting { get; set; }
    /// <summary>
    /// FileType property
    /// </summary>
    [JsonPropertyName("fileType")]
    public InstanceSettingFileTypeSetting_MDTO? FileType { get; set; }
    /// <summary>
    /// Fouo property
    /// </summary>
    [JsonPropertyName("fouo")]
    public InstanceSettingFOUOSetting_MDTO? Fouo { get; set; }
    /// <summary>
    /// Id property
    /// </summary>
    [JsonPropertyName("id")]
    public long Id { get; set; }
    /// <summary>
    /// LotoSrCategories property
    /// </summary>
    [JsonPropertyName("lotoSrCategories")]
    public string? LotoSrCategories { get; set; }
    /// <summary>
    /// MicrosoftClientId property
    /// </summary>
    [JsonPropertyName("microsoftClientId")]
    public string? MicrosoftClientId { get; set; }
    /// <summary>
    /// MicrosoftTenant property
    /// </summary>
    [JsonPropertyName("microsoftTenant")]
    public string? MicrosoftTenant { get; set; }
    /// <summary>
    /// PreloadServerUrl property
    /// </summary>
    [JsonPropertyName("preloadServerUrl")]
    public string? PreloadServerUrl { get; set; }
    /// <summary>
    /// ReferenceOnly property
    /// </summary>
    [JsonPropertyName("referenceOnly")]
    public bool ReferenceOnly { get; set; }
    /// <summary>
    /// RequireTaskStatusReason property
    /// </summary>
    [JsonPropertyName("requireTaskStatusReason")]
    public bool? RequireTaskStatusReason { get; set; }
    /// <summary>
    /// RulesOfBehavior property
    /// </summary>
    [JsonPropertyName("rulesOfBehavior")]
    public InstanceSettingRulesOfBehaviorSetting_MDTO? RulesOfBehavior { get; set; }
    /// <summary>
    /// ShowPerCategoryCaseScreens property
    /// </summary>
    [JsonPropertyName("showPerCategoryCaseScreens")]
    public bool ShowPerCategoryCaseScreens { get; set; }
    /// <summary>
    /// UseNewSRCreate property
    /// </summary>
    [JsonPropertyName("useNewSRCreate")]
    public bool? UseNewSRCreate { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "f2edbc163cd23d9c94b8cbe03a2a25b1";
}

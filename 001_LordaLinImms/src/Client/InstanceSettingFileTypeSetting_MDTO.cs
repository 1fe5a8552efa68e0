using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// InstanceSettingFileTypeSetting_MDTO
/// </summary>
public class InstanceSettingFileTypeSetting_MDTO
{
    #region Data Properties
    /// <summary>
    /// AllowContentTypes property
    /// </summary>
    [JsonPropertyName("allowContentTypes")]
    public string? AllowContentTypes { get; set; }
    /// <summary>
    /// AllowFileExtensions property
    /// </summary>
    [JsonPropertyName("allowFileExtensions")]
    public string? AllowFileExtensions { get; set; }
    /// <summary>
    /// ProhibitContentTypes property
    /// </summary>
    [JsonPropertyName("prohibitContentTypes")]
    public string? ProhibitContentTypes { get; set; }
    /// <summary>
    /// ProhibitFileExtensions property
    /// </summary>
    [JsonPropertyName("prohibitFileExtensions")]
    public string? ProhibitFileExtensions { get; set; }
    #endregion Data Properties
}

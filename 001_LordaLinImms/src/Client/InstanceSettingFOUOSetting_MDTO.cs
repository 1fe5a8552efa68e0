using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// InstanceSettingFOUOSetting_MDTO
/// </summary>
public class InstanceSettingFOUOSetting_MDTO
{
    #region Data Properties
    /// <summary>
    /// AppendFilenamePrefix property
    /// </summary>
    [JsonPropertyName("appendFilenamePrefix")]
    public bool AppendFilenamePrefix { get; set; }
    /// <summary>
    /// AppendFilenameSuffix property
    /// </summary>
    [JsonPropertyName("appendFilenameSuffix")]
    public bool AppendFilenameSuffix { get; set; }
    /// <summary>
    /// BackgroundColor property
    /// </summary>
    [JsonPropertyName("backgroundColor")]
    public string? BackgroundColor { get; set; }
    /// <summary>
    /// Color property
    /// </summary>
    [JsonPropertyName("color")]
    public string? Color { get; set; }
    /// <summary>
    /// DownloadWarning property
    /// </summary>
    [JsonPropertyName("downloadWarning")]
    public string? DownloadWarning { get; set; }
    /// <summary>
    /// Enabled property
    /// </summary>
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// PrintBeforeAfterDataRows property
    /// </summary>
    [JsonPropertyName("printBeforeAfterDataRows")]
    public bool PrintBeforeAfterDataRows { get; set; }
    /// <summary>
    /// PrintoutFooterText property
    /// </summary>
    [JsonPropertyName("printoutFooterText")]
    public string? PrintoutFooterText { get; set; }
    /// <summary>
    /// Text property
    /// </summary>
    [JsonPropertyName("text")]
    public string? Text { get; set; }
    /// <summary>
    /// WatermarkInApp property
    /// </summary>
    [JsonPropertyName("watermarkInApp")]
    public bool WatermarkInApp { get; set; }
    /// <summary>
    /// WatermarkOnExport property
    /// </summary>
    [JsonPropertyName("watermarkOnExport")]
    public bool WatermarkOnExport { get; set; }
    #endregion Data Properties
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// GridLoadOptions_PDTO
/// </summary>
public class GridLoadOptions_PDTO
{
    #region Data Properties
    /// <summary>
    /// GridConfig property
    /// </summary>
    [JsonPropertyName("gridConfig")]
    public GridConfig_PDTO? GridConfig { get; set; }
    /// <summary>
    /// GridConfigUUID property
    /// </summary>
    [JsonPropertyName("gridConfigUUID")]
    public string? GridConfigUUID { get; set; }
    /// <summary>
    /// PageOffset property
    /// </summary>
    [JsonPropertyName("pageOffset")]
    public int? PageOffset { get; set; }
    /// <summary>
    /// PageSize property
    /// </summary>
    [JsonPropertyName("pageSize")]
    public int? PageSize { get; set; }
    /// <summary>
    /// ResultTotalOnly property
    /// </summary>
    [JsonPropertyName("resultTotalOnly")]
    public bool ResultTotalOnly { get; set; }
    /// <summary>
    /// Search property
    /// </summary>
    [JsonPropertyName("search")]
    public string? Search { get; set; }
    #endregion Data Properties
}

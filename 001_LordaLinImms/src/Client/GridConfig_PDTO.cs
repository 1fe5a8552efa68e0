using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// GridConfig_PDTO
/// </summary>
public class GridConfig_PDTO
{
    #region Data Properties
    /// <summary>
    /// Columns property
    /// </summary>
    [JsonPropertyName("columns")]
    public IList<string>? Columns { get; set; }
    /// <summary>
    /// FilterValues property
    /// </summary>
    [JsonPropertyName("filterValues")]
    public IList<DataLoadFilter_PDTO>? FilterValues { get; set; }
    /// <summary>
    /// Filters property
    /// </summary>
    [JsonPropertyName("filters")]
    public IList<string>? Filters { get; set; }
    /// <summary>
    /// SortInfo property
    /// </summary>
    [JsonPropertyName("sortInfo")]
    public SortInfo_PDTO? SortInfo { get; set; }
    #endregion Data Properties
}

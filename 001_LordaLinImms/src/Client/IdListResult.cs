using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IdListResult
/// </summary>
public class IdListResult
{
    #region Data Properties
    /// <summary>
    /// Data property
    /// </summary>
    [JsonPropertyName("data")]
    public IList<long>? Data { get; set; }
    #endregion Data Properties
}

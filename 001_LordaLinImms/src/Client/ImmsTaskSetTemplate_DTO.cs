using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a ImmsTaskSetTemplate
/// </summary>
public class ImmsTaskSetTemplate_DTO : TaskSetTemplate_DTO
{
    #region Data Properties
    /// <summary>
    /// Contract property
    /// </summary>
    [JsonPropertyName("contract")]
    public Contract_DTO? Contract { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "3bae94383c1391f4bd8a1d2c337a2186";
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a ImmsTaskTemplate
/// </summary>
public class ImmsTaskTemplate_DTO : TaskTemplate_DTO
{
    #region Data Properties
    /// <summary>
    /// Contract property
    /// </summary>
    [JsonPropertyName("contract")]
    public Contract_DTO? Contract { get; set; }
    /// <summary>
    /// TaskSetEntityStateLinks property
    /// </summary>
    [JsonPropertyName("taskSetEntityStateLinks")]
    public ICollection<TaskSetEntityStateTaskTemplateLink_DTO>? TaskSetEntityStateLinks { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "d9e5816f4c30d437dc39b7a904b2b4e8";
}

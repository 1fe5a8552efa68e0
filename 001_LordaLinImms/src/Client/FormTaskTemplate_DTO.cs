using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a FormTaskTemplate
/// </summary>
public class FormTaskTemplate_DTO : ImmsTaskTemplate_DTO
{
    #region Data Properties
    /// <summary>
    /// Form property
    /// </summary>
    [JsonPropertyName("form")]
    public WorkForm_DTO? Form { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "8043d99dcc467e4b2e1285831b594e30";
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a FormTaskSetTemplate
/// </summary>
public class FormTaskSetTemplate_DTO : ImmsTaskSetTemplate_DTO
{
    #region Data Properties
    /// <summary>
    /// Disabled property
    /// </summary>
    [JsonPropertyName("disabled")]
    public bool Disabled { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "6480c702738e251c9a2166b93e1b0646";
}

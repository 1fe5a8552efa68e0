using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a InheritedEAVJob
/// </summary>
public class InheritedEavJob_DTO : JobState_DTO
{
    #region Data Properties
    /// <summary>
    /// Flags property
    /// </summary>
    [JsonPropertyName("flags")]
    public int Flags { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "c4d07bc8edb03372d747452f0137615d";
}

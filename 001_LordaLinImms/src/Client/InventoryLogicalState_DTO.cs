using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a InventoryLogicalState
/// </summary>
public class InventoryLogicalState_DTO : LogicalState_DTO
{
    #region Data Properties
    /// <summary>
    /// Type property
    /// </summary>
    [JsonPropertyName("type")]
    public InventoryLogicalStateType? Type { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "6274ef143fd1dcdc8ab54a807fd7b53b";
}

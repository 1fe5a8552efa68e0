using System.Runtime.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Logical role of an inventory (asset) state; the wire values are upper snake case.
/// </summary>
public enum InventoryLogicalStateType
{
    [EnumMember(Value = "CAN_BE_DEPLOYED")]
    CanBeDeployed = 0,
    [EnumMember(Value = "DEFAULT_INSTALLATION_STATE")]
    DefaultInstallationState = 1,
    [EnumMember(Value = "DISPOSE_TARGET")]
    DisposeTarget = 2,
}

namespace LordaLin.Imms.Client;

/// <summary>
/// The logical state types an inventory (asset) state can carry; the value is the Kind a logical state stores.
/// </summary>
public enum InventoryLogicalStateType
{
    [global::System.Runtime.Serialization.EnumMember(Value = "CAN_BE_DEPLOYED")]
    CanBeDeployed = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "DEFAULT_INSTALLATION_STATE")]
    DefaultInstallationState = 1,
    [global::System.Runtime.Serialization.EnumMember(Value = "DISPOSE_TARGET")]
    DisposeTarget = 2,
}

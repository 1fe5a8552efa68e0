namespace LordaLin.Imms.Client;

/// <summary>
/// The category of a location.
/// </summary>
public enum LocationCategory
{
    [global::System.Runtime.Serialization.EnumMember(Value = "SERVICE")]
    Service = 0,
    [global::System.Runtime.Serialization.EnumMember(Value = "WAREHOUSE")]
    Warehouse = 1,
}

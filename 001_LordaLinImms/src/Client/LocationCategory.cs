using System.Runtime.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Kind of a location; the wire values are upper snake case.
/// </summary>
public enum LocationCategory
{
    [EnumMember(Value = "SERVICE")]
    Service = 0,
    [EnumMember(Value = "WAREHOUSE")]
    Warehouse = 1,
}

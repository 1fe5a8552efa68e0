using System.Runtime.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Currency of a price; the wire values are upper snake case.
/// </summary>
public enum InternationalCurrency
{
    [EnumMember(Value = "USD")]
    Usd = 0,
}

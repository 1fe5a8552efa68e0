namespace LordaLin.Imms.Client;

/// <summary>
/// The currency of an amount of money.
/// </summary>
public enum InternationalCurrency
{
    [global::System.Runtime.Serialization.EnumMember(Value = "USD")]
    Usd = 0,
}

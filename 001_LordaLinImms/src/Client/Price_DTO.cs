using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class Price_DTO:IClassCode{[JsonPropertyName("classCode")]public virtual string ClassCode{get;set;}="e928f68ebba3f80bd4994ce0dbf39a0d";
/// <summary>
/// The amount of the price.
/// </summary>
[JsonPropertyName("amount")]
public System.Nullable<decimal> Amount{get;set;}
/// <summary>
/// The currency of the price.
/// </summary>
[JsonPropertyName("currency")]
public System.Nullable<InternationalCurrency> Currency{get;set;}}}

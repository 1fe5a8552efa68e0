/*
 * Carries four price totals for a charge summary, each nullable; it implements IClassCode directly
 * and declares ClassCode virtual, so subclasses can supply their own default string.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ChargeSummary_DTO : IClassCode
{
	[JsonPropertyName("classCode")]
	public virtual string? ClassCode {get; set;} = "df9349a29ffdd4ca7a9a7a80d9412575";

	[JsonPropertyName("grandTotal")]
	public Price_DTO? GrandTotal {get; set;}

	[JsonPropertyName("totalBillableLaborCharge")]
	public Price_DTO? TotalBillableLaborCharge {get; set;}

	[JsonPropertyName("totalMaterialUsage")]
	public Price_DTO? TotalMaterialUsage {get; set;}

	[JsonPropertyName("totalMiscellaneousExpense")]
	public Price_DTO? TotalMiscellaneousExpense {get; set;}
}

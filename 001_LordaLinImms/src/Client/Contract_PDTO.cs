/*
 * Describes a contract in flattened form: related devices and locations appear as lists of long
 * IDs, dates and timezone values travel as strings, and Disabled is a nullable bool so absent and
 * false stay distinct.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Contract_PDTO : GenericDescribed_PDTO
{
	[JsonPropertyName("contractingAgent")]
	public Organization_PDTO? ContractingAgent {get; set;}

	[JsonPropertyName("contractor")]
	public Organization_PDTO? Contractor {get; set;}

	[JsonPropertyName("customer")]
	public Organization_PDTO? Customer {get; set;}

	[JsonPropertyName("deviceIds")]
	public ICollection<long>? DeviceIds {get; set;}

	[JsonPropertyName("disabled")]
	public bool? Disabled {get; set;}

	/// <summary>
	/// Kept as strings, so no date parsing happens during deserialization; any format check falls
	/// to the code that reads them.
	/// </summary>
	[JsonPropertyName("endDate")]
	public string? EndDate {get; set;}

	[JsonPropertyName("locationIds")]
	public ICollection<long>? LocationIds {get; set;}

	[JsonPropertyName("number")]
	public string? Number {get; set;}

	[JsonPropertyName("startDate")]
	public string? StartDate {get; set;}

	[JsonPropertyName("timezone")]
	public string? Timezone {get; set;}

	[JsonPropertyName("timezoneOffset")]
	public string? TimezoneOffset {get; set;}
}

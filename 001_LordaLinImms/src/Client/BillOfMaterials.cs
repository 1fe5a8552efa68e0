/*
 * Describes a bill of materials and its line items as JSON-mapped classes, each property tied to a
 * camelCase key through JsonPropertyName. A bill holds its items and each item points back to its
 * bill, so the object graph can contain cycles when both sides are filled.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class BillOfMaterial_DTO: EntityWithId_DTO
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "3f53547ba23dcbb6b66cc41922829725";

	[JsonPropertyName("created")]
	public DateTime? Created {get; set;}

	[JsonPropertyName("createdBy")]
	public User_DTO? CreatedBy {get; set;}

	[JsonPropertyName("items")]
	public ICollection<BillOfMaterialItem_DTO>? Items {get; set;}

	[JsonPropertyName("mailingAddress")]
	public Address_DTO? MailingAddress {get; set;}

	[JsonPropertyName("sr")]
	public SR_DTO? Sr {get; set;}

	[JsonPropertyName("status")]
	public BillOfMaterialStatus? Status {get; set;}

	[JsonPropertyName("updated")]
	public DateTime? Updated {get; set;}

	[JsonPropertyName("updatedBy")]
	public User_DTO? UpdatedBy {get; set;}
}

public class BillOfMaterialItem_DTO: ResourceBase_DTO
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "218621e3115584aba95dd1b99679674c";

	[JsonPropertyName("billOfMaterial")]
	public BillOfMaterial_DTO? BillOfMaterial {get; set;}

	[JsonPropertyName("customCategory")]
	public string? CustomCategory {get; set;}

	[JsonPropertyName("customManufacturer")]
	public string? CustomManufacturer {get; set;}

	[JsonPropertyName("manufacturer")]
	public Organization_DTO? Manufacturer {get; set;}

	[JsonPropertyName("model")]
	public AssetModel_DTO? Model {get; set;}

	/// <summary>
	/// Nullable, so a missing order stays null rather than becoming 0.
	/// </summary>
	[JsonPropertyName("order")]
	public int? Order {get; set;}

	[JsonPropertyName("purchasingInfo")]
	public PurchasingInfo_DTO? PurchasingInfo {get; set;}
}

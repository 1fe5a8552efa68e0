/*
 * Models a budget and its line items for JSON exchange through System.Text.Json key mappings. A
 * Budget_DTO lists its BudgetItem_DTOs and each item refers back to its budget, so both directions
 * can be populated. Both types override ClassCode with their own fixed default, which deserialized
 * JSON replaces when it carries that key.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Budget_DTO: EntityWithId_DTO, IHasUUID, INamed
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "cd76ba11793dd4dc3f6d20506a3c7566";

	[JsonPropertyName("calculationType")]
	public BudgetCalculationType? CalculationType {get; set;}

	[JsonPropertyName("contract")]
	public Contract_DTO? Contract {get; set;}

	[JsonPropertyName("created")]
	public DateTime? Created {get; set;}

	[JsonPropertyName("createdBy")]
	public User_DTO? CreatedBy {get; set;}

	/// <summary>
	/// Not nullable: when the key is absent from the JSON the value stays 0, so a missing value
	/// cannot be told apart from an explicit zero.
	/// </summary>
	[JsonPropertyName("defaultLifeExpectancyDays")]
	public int DefaultLifeExpectancyDays {get; set;}

	[JsonPropertyName("description")]
	public string? Description {get; set;}

	[JsonPropertyName("device")]
	public Device_DTO? Device {get; set;}

	[JsonPropertyName("endDate")]
	public DateTime? EndDate {get; set;}

	[JsonPropertyName("items")]
	public ICollection<BudgetItem_DTO>? Items {get; set;}

	[JsonPropertyName("lifeExpectancyType")]
	public BudgetAssetLifetimeType? LifeExpectancyType {get; set;}

	[JsonPropertyName("name")]
	public string? Name {get; set;}

	[JsonPropertyName("startDate")]
	public DateTime? StartDate {get; set;}

	[JsonPropertyName("status")]
	public BudgetStatus? Status {get; set;}

	[JsonPropertyName("type")]
	public BudgetType? Type {get; set;}

	[JsonPropertyName("updated")]
	public DateTime? Updated {get; set;}

	[JsonPropertyName("updatedBy")]
	public User_DTO? UpdatedBy {get; set;}

	[JsonPropertyName("uuid")]
	public string? Uuid {get; set;}
}

public class BudgetItem_DTO: EntityWithId_DTO, IDescribed, IHasUUID
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "b2f85c27b51cf55c0a67cb457e585ff8";

	[JsonPropertyName("assetModel")]
	public AssetModel_DTO? AssetModel {get; set;}

	[JsonPropertyName("assetType")]
	public AssetType_DTO? AssetType {get; set;}

	/// <summary>
	/// These counts are plain longs, unlike the nullable references around them; each reads as 0
	/// when its key is missing and can hold values past the int range.
	/// </summary>
	[JsonPropertyName("averageReplacements")]
	public long AverageReplacements {get; set;}

	[JsonPropertyName("budget")]
	public Budget_DTO? Budget {get; set;}

	[JsonPropertyName("budgetCategory")]
	public BudgetCategory_DTO? BudgetCategory {get; set;}

	[JsonPropertyName("created")]
	public DateTime? Created {get; set;}

	[JsonPropertyName("createdBy")]
	public User_DTO? CreatedBy {get; set;}

	[JsonPropertyName("description")]
	public string? Description {get; set;}

	[JsonPropertyName("device")]
	public Device_DTO? Device {get; set;}

	[JsonPropertyName("individualReplacements")]
	public long IndividualReplacements {get; set;}

	[JsonPropertyName("installed")]
	public long Installed {get; set;}

	[JsonPropertyName("installedTotal")]
	public long InstalledTotal {get; set;}

	/// <summary>
	/// Lifetime is an int while the counts beside it are long, so a JSON value above int.MaxValue
	/// fails to deserialize here.
	/// </summary>
	[JsonPropertyName("lifetime")]
	public int Lifetime {get; set;}

	[JsonPropertyName("quantity")]
	public long Quantity {get; set;}

	/// <summary>
	/// The cost is a nested price object rather than a bare number, and is null when the JSON omits
	/// it.
	/// </summary>
	[JsonPropertyName("unitCost")]
	public Price_DTO? UnitCost {get; set;}

	[JsonPropertyName("updated")]
	public DateTime? Updated {get; set;}

	[JsonPropertyName("updatedBy")]
	public User_DTO? UpdatedBy {get; set;}

	[JsonPropertyName("uuid")]
	public string? Uuid {get; set;}
}

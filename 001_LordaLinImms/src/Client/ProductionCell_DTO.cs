using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class ProductionCell_DTO:EntityWithId_DTO,ICanBeDisabled,INamed{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="2de60c4312a963c634994f692ac2a0e8";
/// <summary>
/// The date that this production cell was created.
/// </summary>
[JsonPropertyName("created")]
public System.Nullable<System.DateTime> Created{get;set;}
/// <summary>
/// The user that created this production cell.
/// </summary>
[JsonPropertyName("createdBy")]
public User_DTO CreatedBy{get;set;}
/// <summary>
/// The description of this production cell.
/// </summary>
[JsonPropertyName("description")]
public string Description{get;set;}
/// <summary>
/// Whether or not this production cell is disabled.
/// </summary>
[JsonPropertyName("disabled")]
public bool Disabled{get;set;}
/// <summary>
/// The name of this production cell.
/// </summary>
[JsonPropertyName("name")]
public string Name{get;set;}
/// <summary>
/// The production line that this production cell belongs to.
/// </summary>
[JsonPropertyName("productionLine")]
public ProductionLine_DTO ProductionLine{get;set;}
/// <summary>
/// The date that this production cell was last updated.
/// </summary>
[JsonPropertyName("updated")]
public System.Nullable<System.DateTime> Updated{get;set;}
/// <summary>
/// The user that last updated this production cell.
/// </summary>
[JsonPropertyName("updatedBy")]
public User_DTO UpdatedBy{get;set;}}}

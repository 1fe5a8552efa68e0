using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class ProductionCellPerson_DTO:EntityWithId_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="1f90f6a7d3842d3d628e4e54872c92af";
/// <summary>
/// The user assigned to this production cell person entity.
/// </summary>
[JsonPropertyName("assignee")]
public User_DTO Assignee{get;set;}
/// <summary>
/// The production cell that this production cell person belongs to.
/// </summary>
[JsonPropertyName("productionCell")]
public ProductionCell_DTO ProductionCell{get;set;}}}

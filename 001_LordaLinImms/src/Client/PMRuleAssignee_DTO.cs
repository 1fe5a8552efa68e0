using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleAssignee_DTO:Assignee_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="9ffe820d2fda6db19532d3f1e678ff1d";
/// <summary>
/// The rule that this assignee is assigned to.
/// </summary>
[JsonPropertyName("rule")]
public PMRule_DTO Rule{get;set;}}}

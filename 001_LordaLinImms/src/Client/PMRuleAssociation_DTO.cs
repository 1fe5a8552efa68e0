using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleAssociation_DTO:EntityWithId_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="bfd5e1378596d44f4679e81d4df7f20a";
/// <summary>
/// The rule that this association is for.
/// </summary>
[JsonPropertyName("rule")]
public PMRule_DTO Rule{get;set;}}}

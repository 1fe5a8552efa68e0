using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleUpdate_DTO:EntityUpdate_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="d5afe565e749322a676dc9b8f526fa95";
/// <summary>
/// The rule of this update, after completion.
/// </summary>
[JsonPropertyName("rule")]
public PMRule_DTO Rule{get;set;}}}

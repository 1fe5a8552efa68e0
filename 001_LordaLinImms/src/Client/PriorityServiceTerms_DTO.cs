using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PriorityServiceTerms_DTO:ServiceTerms_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="d0689d37d1e2028c0f0d0c31743c2d28";
/// <summary>
/// The entity related to these service terms.
/// </summary>
[JsonPropertyName("priority")]
public Priority_DTO Priority{get;set;}}}

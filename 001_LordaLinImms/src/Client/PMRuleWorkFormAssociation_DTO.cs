using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleWorkFormAssociation_DTO:PMRuleAssociation_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="c3acb07960e5501e818ebeb2748fdbe6";
/// <summary>
/// The work-form that this workform association is for.
/// </summary>
[JsonPropertyName("workForm")]
public WorkForm_DTO WorkForm{get;set;}}}

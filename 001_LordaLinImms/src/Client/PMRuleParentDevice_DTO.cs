using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleParentDevice_DTO:PMRuleAssociation_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="f2eca23b5193b4d6d9f9541b5508a4c0";
/// <summary>
/// If non-null, then these rules are only available to trigger for tasks connected to devices that are of this particular parent device.
/// </summary>
[JsonPropertyName("parent")]
public Device_DTO Parent{get;set;}}}

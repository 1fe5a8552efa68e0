using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleDevice_DTO:PMRuleWorkFormAssociation_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="d2cf957db41f3b2ceb88fbd9ba1ee53a";
/// <summary>
/// If non-null, then these rules are only available to trigger for tasks connected to this particular device.
/// </summary>
[JsonPropertyName("device")]
public Device_DTO Device{get;set;}}}

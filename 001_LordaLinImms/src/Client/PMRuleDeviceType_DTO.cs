using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleDeviceType_DTO:PMRuleWorkFormAssociation_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="1d82c90a692940da3eef1ddd697aef76";
/// <summary>
/// If non-null, then these rules are only available to trigger for tasks connected to devices that are of this particular device type.
/// </summary>
[JsonPropertyName("deviceType")]
public DeviceType_DTO DeviceType{get;set;}}}

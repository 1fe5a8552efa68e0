using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PMRuleDeviceLogicalStateType_DTO:EntityWithId_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="a75a76141f819545ee0036b0e0d417bd";
/// <summary>
/// The logical state type that this widget is allowed to be used for.
/// </summary>
[JsonPropertyName("logicalStateType")]
public System.Nullable<DeviceLogicalStateType> LogicalStateType{get;set;}
/// <summary>
/// The rule that this logical state type is assigned to.
/// </summary>
[JsonPropertyName("rule")]
public PMRule_DTO Rule{get;set;}}}

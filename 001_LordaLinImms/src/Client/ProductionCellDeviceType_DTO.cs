using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class ProductionCellDeviceType_DTO:EntityWithId_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="2859a2b20f4902bb577592cae64c32d8";
/// <summary>
/// The device type that is associated with this production cell device type.
/// </summary>
[JsonPropertyName("deviceType")]
public DeviceType_DTO DeviceType{get;set;}
/// <summary>
/// The production cell that this production cell device type belongs to.
/// </summary>
[JsonPropertyName("productionCell")]
public ProductionCell_DTO ProductionCell{get;set;}}}

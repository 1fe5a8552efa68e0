using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PowerDBAssetSearch_MDTO{
/// <summary>
/// Any attributes specific for the asset we are looking for.
/// </summary>
[JsonPropertyName("attributes")]
public System.Collections.Generic.IList<string> Attributes{get;set;}
/// <summary>
/// Each entry pairs a contract id with a system id; an empty list gives no contract to search
/// under.
/// </summary>
[JsonPropertyName("contracts")]
public System.Collections.Generic.IList<PowerDBContractAndSystemId_MDTO> Contracts{get;set;}}}

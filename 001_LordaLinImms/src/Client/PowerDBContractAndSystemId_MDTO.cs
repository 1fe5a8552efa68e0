using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PowerDBContractAndSystemId_MDTO{
/// <summary>
/// The ID of the contract used to search for the PowerDB asset.
/// </summary>
[JsonPropertyName("contractId")]
public long ContractId{get;set;}
/// <summary>
/// The system ID of the file used to search for the PowerDB asset.
/// </summary>
[JsonPropertyName("immsSystemId")]
public long ImmsSystemId{get;set;}}}

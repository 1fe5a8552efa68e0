using System.Text.Json.Serialization;
namespace LordaLin.Imms.Client{public class PrintoutRecipient_DTO:Assignee_DTO{[JsonPropertyName("classCode")]public override string ClassCode{get;set;}="0680f0a096016a9a2f49b9d80fb25bd4";
/// <summary>
/// The contract of a contract-level recipient
/// </summary>
[JsonPropertyName("contract")]
public Contract_DTO Contract{get;set;}
/// <summary>
/// The entity to which this recipient applies
/// </summary>
[JsonPropertyName("entity")]
public System.Nullable<ImmsEntity> Entity{get;set;}}}

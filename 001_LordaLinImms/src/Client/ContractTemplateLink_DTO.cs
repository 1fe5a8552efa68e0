/*
 * Records a link from a contract to a template, which is itself typed as a contract. The link also
 * holds the section it covers, an inactive flag, and when it was last applied, which is nullable.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractTemplateLink_DTO : EntityWithId_DTO
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("inactive")]
    public bool Inactive { get; set; }

    [JsonPropertyName("lastApplied")]
    public DateTime? LastApplied { get; set; }

    [JsonPropertyName("section")]
    public ContractSection? Section { get; set; }

    [JsonPropertyName("template")]
    public Contract_DTO Template { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "a669e0954850193af2536eaa11194a7c";
}

/*
 * Extends the general service terms with the contract they apply to, and overrides the inherited
 * class code default.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractServiceTerms_DTO : ServiceTerms_DTO
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "42fe7b98041888f017533a85c0ed8afc";
}

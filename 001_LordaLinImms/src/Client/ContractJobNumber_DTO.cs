/*
 * Links one contract to one job number as an entity with an id, and gives every new instance a
 * fixed class code string under the "classCode" key.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractJobNumber_DTO : EntityWithId_DTO
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("jobNumber")]
    public JobNumber_DTO JobNumber { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "d9cc18cc6ff68493a98e84ff25d52fc9";
}

/*
 * Pairs a contract with a work form, implementing IClassCode directly with a virtual class code
 * that subclasses may override.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractWorkForm_DTO :  IClassCode
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("workForm")]
    public WorkForm_DTO WorkForm { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "54b5cfab03cf5167d96caa091f799297";
}

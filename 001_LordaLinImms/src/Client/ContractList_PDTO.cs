/*
 * Wraps a list of contract summaries under the JSON key "contracts".
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class ContractList_PDTO
{
    [JsonPropertyName("contracts")]
    public IList<Contract_PDTO> Contracts { get; set; }
}

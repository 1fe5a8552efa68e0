/*
 * Describes one install or uninstall event through its category, comment, date, and the Sr and Wt
 * references. DeploymentHistory_DTO holds one of these for each side of a deployment.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeploymentData_DTO :  IClassCode
{
    [JsonPropertyName("category")]
    public DeploymentCategory? Category { get; set; }

    [JsonPropertyName("comment")]
    public string Comment { get; set; }

    [JsonPropertyName("date")]
    public DateTime? Date { get; set; }

    [JsonPropertyName("sr")]
    public SR_DTO Sr { get; set; }

    [JsonPropertyName("wt")]
    public WT_DTO Wt { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "c709464a11d44ee58db442d5e52dd75f";
}

/*
 * Wraps a list of deployment history summaries under the JSON key "deployments".
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeploymentHistoryList_PDTO
{
    [JsonPropertyName("deployments")]
    public IList<DeploymentHistory_PDTO> Deployments { get; set; }
}

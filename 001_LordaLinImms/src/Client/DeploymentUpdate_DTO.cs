/*
 * Carries an entity update for a deployment change, with one history record for the install side
 * and one for the uninstall side, and overrides the inherited class code default.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeploymentUpdate_DTO : ImmsEntityUpdate_DTO
{
    [JsonPropertyName("installDeploymentHistory")]
    public DeploymentHistory_DTO InstallDeploymentHistory { get; set; }

    [JsonPropertyName("uninstallDeploymentHistory")]
    public DeploymentHistory_DTO UninstallDeploymentHistory { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "60cf53627b9295861e752a365eb451ec";
}

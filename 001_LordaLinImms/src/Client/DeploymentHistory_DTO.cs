/*
 * Models a deployment record pairing an asset with a device, along with the install and uninstall
 * event data for that pairing. A lighter summary class alongside it keeps only the ids and dates.
 * The full form links each record to neighbouring records of the same type, and it also names the
 * neighbouring asset or device directly.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DeploymentHistory_DTO : EntityWithId_DTO
{
    [JsonPropertyName("asset")]
    public Asset_DTO Asset { get; set; }

    [JsonPropertyName("device")]
    public Device_DTO Device { get; set; }

    [JsonPropertyName("installData")]
    public DeploymentData_DTO InstallData { get; set; }

    [JsonPropertyName("lastActionDate")]
    public DateTime? LastActionDate { get; set; }

    /// <summary>
    /// The four Next and Previous Deployment properties reference other DeploymentHistory_DTO
    /// records. When both directions are set, the history forms a doubly linked, cyclic object
    /// graph.
    /// </summary>
    [JsonPropertyName("nextAssetDeployment")]
    public DeploymentHistory_DTO NextAssetDeployment { get; set; }

    /// <summary>
    /// NextAssetForDevice and the other For properties give the neighbouring asset or device itself
    /// rather than its deployment record.
    /// </summary>
    [JsonPropertyName("nextAssetForDevice")]
    public Asset_DTO NextAssetForDevice { get; set; }

    [JsonPropertyName("nextDeviceDeployment")]
    public DeploymentHistory_DTO NextDeviceDeployment { get; set; }

    [JsonPropertyName("nextDeviceForAsset")]
    public Device_DTO NextDeviceForAsset { get; set; }

    [JsonPropertyName("previousAssetDeployment")]
    public DeploymentHistory_DTO PreviousAssetDeployment { get; set; }

    [JsonPropertyName("previousAssetForDevice")]
    public Asset_DTO PreviousAssetForDevice { get; set; }

    [JsonPropertyName("previousDeviceDeployment")]
    public DeploymentHistory_DTO PreviousDeviceDeployment { get; set; }

    [JsonPropertyName("previousDeviceForAsset")]
    public Device_DTO PreviousDeviceForAsset { get; set; }

    [JsonPropertyName("uninstallData")]
    public DeploymentData_DTO UninstallData { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "2d8f8a853aa276fd60e02f8ba35b4ea9";
}

/// <summary>
/// Summary shape implementing IHasId. It flattens the install and uninstall events to nullable
/// DateTime fields instead of full DeploymentData_DTO objects.
/// </summary>
public class DeploymentHistory_PDTO : IHasId
{
    [JsonPropertyName("asset")]
    public Asset_PDTO Asset { get; set; }

    [JsonPropertyName("device")]
    public Device_PDTO Device { get; set; }

    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("installed")]
    public DateTime? Installed { get; set; }

    [JsonPropertyName("uninstalled")]
    public DateTime? Uninstalled { get; set; }
}

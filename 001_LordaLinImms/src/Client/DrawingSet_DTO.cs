/*
 * Full serialized drawing set: identity and audit fields, linked contracts, location, design
 * connector, root device, its drawings, and device resolution results with separate counts.
 * Drawings and Contracts nest types that can refer back to a DrawingSet_DTO, so the object graph
 * can loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingSet_DTO : EntityWithId_DTO, ICanBeDisabled, IDescribed, IHasLastModified, INamed
{
    [JsonPropertyName("contracts")]
    public ICollection<DrawingSetContract_DTO> Contracts { get; set; }

    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO CreatedBy { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("designConnector")]
    public DesignConnectorProfile_DTO DesignConnector { get; set; }

    /// <summary>
    /// Devices and UnresolvedDevices hold plain strings, while ResolvedDevices holds
    /// DeviceLite_VDTO objects.
    /// </summary>
    [JsonPropertyName("devices")]
    public ICollection<string> Devices { get; set; }

    [JsonPropertyName("disabled")]
    public bool Disabled { get; set; }

    /// <summary>
    /// Each Drawing_DTO has its own DrawingSet property, so a set whose drawings point back at it
    /// forms a cycle that default System.Text.Json options refuse to serialize; break the link or
    /// configure reference handling first.
    /// </summary>
    [JsonPropertyName("drawings")]
    public ICollection<Drawing_DTO> Drawings { get; set; }

    /// <summary>
    /// Kept apart from Drawings and reads 0 when absent; nothing here keeps it equal to
    /// Drawings.Count.
    /// </summary>
    [JsonPropertyName("drawingsCount")]
    public long DrawingsCount { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    [JsonPropertyName("location")]
    public Location_DTO Location { get; set; }

    [JsonPropertyName("markedForPurge")]
    public bool MarkedForPurge { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// The three device counts are independent longs, so a split such as TotalDeviceCount 10 with 7
    /// resolved and 3 unresolved is not enforced by this class.
    /// </summary>
    [JsonPropertyName("resolvedDeviceCount")]
    public long ResolvedDeviceCount { get; set; }

    [JsonPropertyName("resolvedDevices")]
    public ICollection<DeviceLite_VDTO> ResolvedDevices { get; set; }

    [JsonPropertyName("rootDevice")]
    public Device_DTO RootDevice { get; set; }

    [JsonPropertyName("totalDeviceCount")]
    public long TotalDeviceCount { get; set; }

    [JsonPropertyName("unresolvedDeviceCount")]
    public long UnresolvedDeviceCount { get; set; }

    [JsonPropertyName("unresolvedDevices")]
    public ICollection<string> UnresolvedDevices { get; set; }

    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public User_DTO UpdatedBy { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "8f4f2f95d9639634c0085e154e2bee71";
}

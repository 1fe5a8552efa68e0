/*
 * Defines three serialized forms of a drawing. Drawing_DTO is the full entity with category,
 * designator, set, file data, model version fields and device resolution results. Drawing_MDTO
 * adds a DeviceNames string and replaces the classCode default. Drawing_PDTO is a slimmer
 * GenericDescribed_PDTO form that nests PDTO types for the category, set, file and location.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class Drawing_DTO : EntityWithId_DTO, IDescribed, IHasLastModified, IHasUUID, INamed
{
    [JsonPropertyName("allowSrPlacement")]
    public bool AllowSrPlacement { get; set; }

    [JsonPropertyName("category")]
    public DrawingCategory_DTO Category { get; set; }

    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO CreatedBy { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    /// <summary>
    /// The designator carries enum-typed discipline and type, while the create/edit input sends
    /// these as strings.
    /// </summary>
    [JsonPropertyName("designator")]
    public DrawingDesignator_DTO Designator { get; set; }

    [JsonPropertyName("devices")]
    public ICollection<DrawingDeviceName_DTO> Devices { get; set; }

    /// <summary>
    /// DrawingSet_DTO lists Drawings in turn, so linking both ways creates a cycle that default
    /// System.Text.Json options will not serialize.
    /// </summary>
    [JsonPropertyName("drawingSet")]
    public DrawingSet_DTO DrawingSet { get; set; }

    /// <summary>
    /// ExternalId, ExternalName and PublishingType match the fields of
    /// DrawingCreateEditByExternalId_IDTO.
    /// </summary>
    [JsonPropertyName("externalId")]
    public string ExternalId { get; set; }

    [JsonPropertyName("externalName")]
    public string ExternalName { get; set; }

    [JsonPropertyName("fileMetaData")]
    public FileMetaData_DTO FileMetaData { get; set; }

    [JsonPropertyName("fileName")]
    public string FileName { get; set; }

    /// <summary>
    /// Nullable, so a drawing with no known file type stays null rather than taking the enum's zero
    /// value.
    /// </summary>
    [JsonPropertyName("fileType")]
    public DrawingFileType? FileType { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    [JsonPropertyName("location")]
    public Location_DTO Location { get; set; }

    [JsonPropertyName("modelName")]
    public string ModelName { get; set; }

    /// <summary>
    /// ModelVersion and ModelVersionDate are separate nullable fields, and this class lets either
    /// be set without the other.
    /// </summary>
    [JsonPropertyName("modelVersion")]
    public int? ModelVersion { get; set; }

    [JsonPropertyName("modelVersionDate")]
    public DateTime? ModelVersionDate { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("projectName")]
    public string ProjectName { get; set; }

    [JsonPropertyName("publishingType")]
    public string PublishingType { get; set; }

    [JsonPropertyName("remoteFileURL")]
    public string RemoteFileURL { get; set; }

    /// <summary>
    /// The counts are non-nullable longs held apart from the collections, so they read 0 when
    /// missing and are never recomputed from ResolvedDevices or UnresolvedDevices here.
    /// </summary>
    [JsonPropertyName("resolvedDeviceCount")]
    public long ResolvedDeviceCount { get; set; }

    [JsonPropertyName("resolvedDevices")]
    public ICollection<DeviceLite_VDTO> ResolvedDevices { get; set; }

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

    [JsonPropertyName("urn")]
    public string Urn { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "6ec66b6dcb28f540aac619699c23836b";
}

/// <summary>
/// ClassCode is virtual, so reading it on a Drawing_MDTO, even through a Drawing_DTO reference,
/// returns this subtype's default unless JSON supplied another value.
/// </summary>
public class Drawing_MDTO : Drawing_DTO
{
    /// <summary>
    /// All device names sit in one string here, unlike the Devices collection inherited from
    /// Drawing_DTO.
    /// </summary>
    [JsonPropertyName("deviceNames")]
    public string DeviceNames { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "ae69179ba9b4411abac4188004a77e22";
}

/// <summary>
/// Not derived from Drawing_DTO; its members come from GenericDescribed_PDTO plus the four below.
/// </summary>
public class Drawing_PDTO : GenericDescribed_PDTO
{
    [JsonPropertyName("category")]
    public GenericDescribed_PDTO Category { get; set; }

    [JsonPropertyName("drawingSet")]
    public DrawingSet_PDTO DrawingSet { get; set; }

    [JsonPropertyName("file")]
    public FileMetaData_PDTO File { get; set; }

    [JsonPropertyName("location")]
    public Hierarchical_PDTO Location { get; set; }
}

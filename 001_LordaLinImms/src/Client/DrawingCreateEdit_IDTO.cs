/*
 * Input shape for creating or editing a drawing, serialized with System.Text.Json under the key
 * given in each attribute. The abstract base holds every field so that DrawingCreateEdit_IDTO and
 * the external-id variant share one set, and each member is virtual so a subclass can override it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public abstract class DrawingCreateEditBase_IDTO
{
    /// <summary>
    /// Flags and numbers are nullable, so an unset value serializes as null rather than false or 0.
    /// </summary>
    [JsonPropertyName("allowPinPlacement")]
    public virtual bool? AllowPinPlacement { get; set; }

    [JsonPropertyName("categoryId")]
    public virtual long? CategoryId { get; set; }

    [JsonPropertyName("description")]
    public virtual string Description { get; set; }

    [JsonPropertyName("discipline")]
    public virtual string Discipline { get; set; }

    /// <summary>
    /// A drawing set and a location can each be given by name and by id, and this class neither
    /// requires one of them nor checks that they match.
    /// </summary>
    [JsonPropertyName("drawingSet")]
    public virtual string DrawingSet { get; set; }

    [JsonPropertyName("drawingSetId")]
    public virtual long? DrawingSetId { get; set; }

    [JsonPropertyName("fileId")]
    public virtual long? FileId { get; set; }

    [JsonPropertyName("fileName")]
    public virtual string FileName { get; set; }

    [JsonPropertyName("location")]
    public virtual string Location { get; set; }

    [JsonPropertyName("locationId")]
    public virtual long? LocationId { get; set; }

    [JsonPropertyName("modifier")]
    public virtual string Modifier { get; set; }

    [JsonPropertyName("name")]
    public virtual string Name { get; set; }

    [JsonPropertyName("revision")]
    public virtual string Revision { get; set; }

    [JsonPropertyName("sequenceNumber")]
    public virtual int? SequenceNumber { get; set; }

    [JsonPropertyName("type")]
    public virtual string Type { get; set; }
}

/// <summary>
/// Adds nothing to the base and exists as a concrete type for the shared fields.
/// </summary>
public class DrawingCreateEdit_IDTO : DrawingCreateEditBase_IDTO
{
}

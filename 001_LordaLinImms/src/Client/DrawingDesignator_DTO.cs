/*
 * Holds the parts of a drawing designator: discipline, type, modifier, revision and sequence
 * number, plus a default classCode. Discipline and Type use the DrawingNCSEnums types here, while
 * the create/edit input carries them as plain strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingDesignator_DTO : IClassCode
{
    [JsonPropertyName("discipline")]
    public DrawingNCSEnumsDiscipline? Discipline { get; set; }

    [JsonPropertyName("modifier")]
    public string Modifier { get; set; }

    [JsonPropertyName("revision")]
    public string Revision { get; set; }

    [JsonPropertyName("sequenceNumber")]
    public int? SequenceNumber { get; set; }

    [JsonPropertyName("type")]
    public DrawingNCSEnumsType? Type { get; set; }

    /// <summary>
    /// Virtual so a subclass can replace this default, and a classCode key in incoming JSON
    /// overwrites it through the public setter.
    /// </summary>
    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "e7b95cb65c00f83c24c97fed8d44d147";
}

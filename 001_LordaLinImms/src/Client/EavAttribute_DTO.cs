/*
 * Full definition of a custom attribute: datatype and formatting options, validation limits and
 * pattern, choice list, group, read and update permissions, and display size. BoundTo and FilterBy
 * point to other EavAttribute_DTO instances, so attributes can chain into a graph of references.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class EavAttribute_DTO : EntityWithId_DTO, IDescribed, IHasLastModified, IHasOrder, IHasUUID, INamed
{
    [JsonPropertyName("boolNo")]
    public string BoolNo { get; set; }

    [JsonPropertyName("boolYes")]
    public string BoolYes { get; set; }

    /// <summary>
    /// Self-typed reference, and an attribute reaching itself through BoundTo or FilterBy forms a
    /// cycle that default System.Text.Json serialization rejects.
    /// </summary>
    [JsonPropertyName("boundTo")]
    public EavAttribute_DTO BoundTo { get; set; }

    [JsonPropertyName("choiceValues")]
    public ICollection<AttributeChoice_DTO> ChoiceValues { get; set; }

    [JsonPropertyName("datatype")]
    public EavDatatype? Datatype { get; set; }

    [JsonPropertyName("dateFormat")]
    public string DateFormat { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("filterBy")]
    public EavAttribute_DTO FilterBy { get; set; }

    [JsonPropertyName("floatFormat")]
    public FloatFormat? FloatFormat { get; set; }

    [JsonPropertyName("format")]
    public string Format { get; set; }

    [JsonPropertyName("group")]
    public AttributeGroup_DTO Group { get; set; }

    /// <summary>
    /// Height and Width are nullable ints, so unset sizes stay null instead of 0.
    /// </summary>
    [JsonPropertyName("height")]
    public int? Height { get; set; }

    [JsonPropertyName("inlineImage")]
    public bool InlineImage { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    /// <summary>
    /// Min and Max are strings rather than numbers, so one pair of fields can hold limits for any
    /// datatype, and parsing them is left to the code that reads them.
    /// </summary>
    [JsonPropertyName("max")]
    public string Max { get; set; }

    [JsonPropertyName("maxLength")]
    public int? MaxLength { get; set; }

    [JsonPropertyName("min")]
    public string Min { get; set; }

    [JsonPropertyName("multiInstance")]
    public bool MultiInstance { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Nullable, so an attribute without a set position stays null rather than sorting as 0.
    /// </summary>
    [JsonPropertyName("order")]
    public int? Order { get; set; }

    [JsonPropertyName("ordinalChoice")]
    public bool OrdinalChoice { get; set; }

    [JsonPropertyName("readPermission")]
    public Permission_DTO ReadPermission { get; set; }

    /// <summary>
    /// Holds the pattern text only; nothing here compiles or applies it, and RegexMessage is a
    /// separate string.
    /// </summary>
    [JsonPropertyName("regex")]
    public string Regex { get; set; }

    [JsonPropertyName("regexMessage")]
    public string RegexMessage { get; set; }

    [JsonPropertyName("showEmpty")]
    public bool ShowEmpty { get; set; }

    [JsonPropertyName("time24Hours")]
    public bool Time24Hours { get; set; }

    [JsonPropertyName("updatePermission")]
    public Permission_DTO UpdatePermission { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("width")]
    public int? Width { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "5747aa7af3d296372091ab7625e7d92b";
}

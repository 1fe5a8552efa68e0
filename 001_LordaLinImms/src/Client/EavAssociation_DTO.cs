/*
 * Wraps one EavAttribute_DTO with settings for each association: a field behavior, defaults given
 * as text, choice or file, a formula and an optional instance cap, plus a uuid and last-modified
 * time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class EavAssociation_DTO : EntityWithId_DTO, IHasLastModified, IHasUUID
{
    [JsonPropertyName("attribute")]
    public EavAttribute_DTO Attribute { get; set; }

    [JsonPropertyName("behavior")]
    public FieldBehavior? Behavior { get; set; }

    /// <summary>
    /// There are three default slots (DefaultValue text, ChoiceDefaultValue and DefaultFile), and
    /// this class does not limit how many of them are set.
    /// </summary>
    [JsonPropertyName("choiceDefaultValue")]
    public AttributeChoice_DTO ChoiceDefaultValue { get; set; }

    [JsonPropertyName("defaultFile")]
    public FileMetaData_DTO DefaultFile { get; set; }

    [JsonPropertyName("defaultValue")]
    public string DefaultValue { get; set; }

    [JsonPropertyName("formula")]
    public string Formula { get; set; }

    /// <summary>
    /// Nullable, so a missing cap stays null rather than reading as 0.
    /// </summary>
    [JsonPropertyName("instanceCountMax")]
    public int? InstanceCountMax { get; set; }

    [JsonPropertyName("lastModified")]
    public DateTime? LastModified { get; set; }

    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "c51ba8199c12266a29f3b1b02379a321";
}

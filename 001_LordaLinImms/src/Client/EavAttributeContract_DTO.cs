/*
 * Entity with its own id that pairs one EavAttribute_DTO with one Contract_DTO and carries a
 * classCode default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class EavAttributeContract_DTO : EntityWithId_DTO
{
    [JsonPropertyName("attribute")]
    public EavAttribute_DTO Attribute { get; set; }

    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "c158af0bfd5989d1b85bcb96aef57dec";
}

/*
 * Drawing category payload that takes every field from EntityCategory_DTO and only supplies its
 * own default classCode value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingCategory_DTO : EntityCategory_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "7fccde290d0398a836738eeb64f08340";
}

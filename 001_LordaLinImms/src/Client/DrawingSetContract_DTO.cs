/*
 * Pairs one Contract_DTO with one DrawingSet_DTO and carries its own default classCode;
 * DrawingSet_DTO holds a collection of these in Contracts.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingSetContract_DTO : IClassCode
{
    [JsonPropertyName("contract")]
    public Contract_DTO Contract { get; set; }

    [JsonPropertyName("drawingSet")]
    public DrawingSet_DTO DrawingSet { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "34870f7df21766ca3a5d92bd678cce82";
}

/*
 * Wraps a single integer that serializes to JSON under the key "value".
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class CSSColor
{
    [JsonPropertyName("value")]
    public int Value { get; set; }
}

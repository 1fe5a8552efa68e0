/*
 * Wraps a single user-facing error message read from or written to JSON.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ResourceError
{
    [JsonPropertyName("userMessage")]
    public string UserMessage { get; set; }
}

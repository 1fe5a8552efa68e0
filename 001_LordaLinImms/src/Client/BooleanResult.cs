/*
 * Wraps a single nullable flag read from the booleanResult JSON key.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class BooleanResult
{
	[JsonPropertyName("booleanResult")]
	public bool? Result { get; set; }
}

/*
 * Extends a choice with a link to the choice set it belongs to.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class ChoiceSetValue_DTO: Choice_DTO
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "fe1dfa0971cd75e620a94c9e457fd5d4";

	[JsonPropertyName("choiceSet")]
	public ChoiceSet_DTO? ChoiceSet {get; set;}
}

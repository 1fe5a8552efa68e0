/*
 * Pairs one entity category with one entity state machine as an identified record, each side
 * nullable and mapped to its own JSON key.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class CategoryStateMachineLink_DTO: EntityWithId_DTO
{
	[JsonPropertyName("classCode")]
	public override string? ClassCode {get; set;} = "8f91d72b8e085deadfc494744e8bf025";

	[JsonPropertyName("category")]
	public EntityCategory_DTO? Category {get; set;}

	[JsonPropertyName("machine")]
	public EntityStateMachine_DTO? Machine {get; set;}
}

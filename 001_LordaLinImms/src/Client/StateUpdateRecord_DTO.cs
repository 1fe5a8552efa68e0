/*
 * Records one state change of an entity update: the state and reason, the transition used, timing
 * fields, elapsed work time and an undone flag.
 */
#nullable disable

using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class StateUpdateRecord_DTO : EntityWithId_DTO
	{
		[JsonPropertyName ("effectiveEnd")]
		public System.Nullable<DateTime> EffectiveEnd { get; set; }
		[JsonPropertyName ("elapsedWorkTime")]
		public int ElapsedWorkTime { get; set; }
		[JsonPropertyName ("expectedRelease")]
		public System.Nullable<DateTime> ExpectedRelease { get; set; }
		[JsonPropertyName ("reason")]
		public StateReason_DTO Reason { get; set; }
		[JsonPropertyName ("state")]
		public EntityState_DTO State { get; set; }
		[JsonPropertyName ("transition")]
		public MachineTransition_DTO Transition { get; set; }
		/// <summary>
		/// TransitionedFrom and UndoneRecord refer back to this same type, so records can chain,
		/// and each linked record nests inside the one that holds it when serialized as JSON.
		/// </summary>
		[JsonPropertyName ("transitionedFrom")]
		public StateUpdateRecord_DTO TransitionedFrom { get; set; }
		[JsonPropertyName ("undone")]
		public bool Undone { get; set; }
		[JsonPropertyName ("undoneRecord")]
		public StateUpdateRecord_DTO UndoneRecord { get; set; }
		[JsonPropertyName ("update")]
		public EntityUpdateWithState_DTO Update { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "3d749aed4c33a4168480bc72d7eb984c";
	}
}

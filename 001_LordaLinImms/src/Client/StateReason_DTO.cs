/*
 * Describes a named, disableable reason tied to an entity state; ClassCode is overridden with a
 * fixed string that serializes under the classCode key.
 */
#nullable disable

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class StateReason_DTO : EntityWithId_DTO, ICanBeDisabled, INamed
	{
		[JsonPropertyName ("disabled")]
		public bool Disabled { get; set; }
		[JsonPropertyName ("name")]
		public string Name { get; set; }
		[JsonPropertyName ("state")]
		public EntityState_DTO State { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "41d6829f429d18ca2e07c5659e36b95e";
	}
}

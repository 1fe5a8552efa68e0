/*
 * Describes a period in which an assignee is unavailable, with a category, a description, and
 * fields recording who created and last updated it. It is exchanged as camelCase JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for UnavailableScheduleBlocks data sent to and received from the cloud web API.
	/// </summary>
	public class UnavailableScheduleBlock_DTO:EntityWithId_DTO
	{
		[JsonPropertyName("assignee")]
		public User_DTO Assignee { get; set; }
		[JsonPropertyName("category")]
		public UnavailableBlockCategory_DTO Category { get; set; }
		[JsonPropertyName("created")]
		public DateTime? Created { get; set; }
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName("description")]
		public string Description { get; set; }
		/// <summary>
		/// Both bounds are nullable and stay null when the JSON omits them.
		/// </summary>
		[JsonPropertyName("endDateTime")]
		public DateTime? EndDateTime { get; set; }
		[JsonPropertyName("startDateTime")]
		public DateTime? StartDateTime { get; set; }
		[JsonPropertyName("updated")]
		public DateTime? Updated { get; set; }
		[JsonPropertyName("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		/// <summary>
		/// Overrides the base default so that serialized instances carry this class's own code.
		/// </summary>
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "3404052878b91bc9765a543659cad3dd";
	}
}

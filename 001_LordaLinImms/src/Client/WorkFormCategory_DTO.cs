/*
 * Names a category of work forms with a type, a disabled flag, and created, updated and
 * last-modified fields. It implements the interfaces for disabling, last-modified tracking and
 * naming.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormCategory data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormCategory_DTO:EntityWithId_DTO,ICanBeDisabled,IHasLastModified,INamed
	{
		[JsonPropertyName("created")]
		public DateTime? Created { get; set; }
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy { get; set; }
		/// <summary>
		/// Non-nullable, so a payload without it deserializes as false.
		/// </summary>
		[JsonPropertyName("disabled")]
		public bool Disabled { get; set; }
		/// <summary>
		/// Kept separately from Updated; both are nullable and set independently here.
		/// </summary>
		[JsonPropertyName("lastModified")]
		public DateTime? LastModified { get; set; }
		[JsonPropertyName("name")]
		public string Name { get; set; }
		[JsonPropertyName("type")]
		public WorkFormCategoryType? Type { get; set; }
		[JsonPropertyName("updated")]
		public DateTime? Updated { get; set; }
		[JsonPropertyName("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "74ec7bbc75df15cd307bc49f0106361d";
	}
}

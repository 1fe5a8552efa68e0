/*
 * Describes a supply condition code with display fields (name, title, description, color,
 * precedence), a compliance value, a disabled flag and audit fields for creation, update and last
 * modification. It implements the matching interfaces through these properties and overrides
 * ClassCode with its own fixed string.
 */
#nullable disable

using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class SupplyConditionCode_DTO : EntityWithId_DTO, ICanBeDisabled, IColored, IDescribed, IHasLastModified, IHasPrecedence, INamed, ITitled
	{
		/// <summary>
		/// Color, Compliance and Precedence are nullable, so an absent JSON key leaves them null
		/// instead of zero or the enum's default value.
		/// </summary>
		[JsonPropertyName ("color")]
		public System.Nullable<int> Color { get; set; }
		[JsonPropertyName ("compliance")]
		public System.Nullable<AssetConditionCompliance> Compliance { get; set; }
		[JsonPropertyName ("created")]
		public System.Nullable<DateTime> Created { get; set; }
		[JsonPropertyName ("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName ("description")]
		public string Description { get; set; }
		[JsonPropertyName ("disabled")]
		public bool Disabled { get; set; }
		[JsonPropertyName ("lastModified")]
		public System.Nullable<DateTime> LastModified { get; set; }
		[JsonPropertyName ("name")]
		public string Name { get; set; }
		[JsonPropertyName ("precedence")]
		public System.Nullable<int> Precedence { get; set; }
		[JsonPropertyName ("title")]
		public string Title { get; set; }
		[JsonPropertyName ("updated")]
		public System.Nullable<DateTime> Updated { get; set; }
		[JsonPropertyName ("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "8b7adf45c2fbd4fc77698cd07c332322";
	}
}

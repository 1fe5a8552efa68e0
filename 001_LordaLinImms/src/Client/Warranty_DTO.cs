/*
 * Groups warranty terms: cost, vendor organization, start and end dates, notes and the RMA text.
 * It has no id and implements the class-code interface directly.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for Warranty data sent to and received from the cloud web API.
	/// </summary>
	public class Warranty_DTO:IClassCode
	{
		[JsonPropertyName("warrantyCost")]
		public Price_DTO WarrantyCost { get; set; }
		/// <summary>
		/// The start and end dates both stay null when the JSON omits them.
		/// </summary>
		[JsonPropertyName("warrantyEnd")]
		public DateTime? WarrantyEnd { get; set; }
		[JsonPropertyName("warrantyNotes")]
		public string WarrantyNotes { get; set; }
		[JsonPropertyName("warrantyRMA")]
		public string WarrantyRMA { get; set; }
		[JsonPropertyName("warrantyStart")]
		public DateTime? WarrantyStart { get; set; }
		[JsonPropertyName("warrantyVendor")]
		public Organization_DTO WarrantyVendor { get; set; }
		[JsonPropertyName("classCode")]
		public virtual string ClassCode { get; set; } = "b8ebec5e158b2df7568d3d2da346e186";
	}
}

/*
 * Describes a symptom as a node in a hierarchy of symptoms, passing its own type to
 * HierarchicalObject_DTO. It carries approval, creation and update audit fields, ordering,
 * severity, minutes and a group-label flag. It holds its SymptomOccurrences_DTO entries and
 * SRSymptom_DTO links as collections, and SymptomOccurrences_DTO points back to a Symptom_DTO, so
 * a fully populated graph can loop back on itself.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	public class Symptom_DTO : HierarchicalObject_DTO<Symptom_DTO>, IDescribed, IHasLastModified, IHasOrder, INamed
	{
		[JsonPropertyName ("approved")]
		public System.Nullable<DateTime> Approved { get; set; }
		[JsonPropertyName ("approvedBy")]
		public User_DTO ApprovedBy { get; set; }
		[JsonPropertyName ("created")]
		public System.Nullable<DateTime> Created { get; set; }
		[JsonPropertyName ("createdBy")]
		public User_DTO CreatedBy { get; set; }
		[JsonPropertyName ("groupLabel")]
		public bool GroupLabel { get; set; }
		[JsonPropertyName ("lastModified")]
		public System.Nullable<DateTime> LastModified { get; set; }
		[JsonPropertyName ("minutes")]
		public System.Nullable<int> Minutes { get; set; }
		/// <summary>
		/// OccurrenceCount is a separate nullable int next to the Occurrences collection; this type
		/// does not compute one from the other.
		/// </summary>
		[JsonPropertyName ("occurrenceCount")]
		public System.Nullable<int> OccurrenceCount { get; set; }
		[JsonPropertyName ("occurrences")]
		public ICollection<SymptomOccurrences_DTO> Occurrences { get; set; }
		[JsonPropertyName ("order")]
		public System.Nullable<int> Order { get; set; }
		[JsonPropertyName ("severity")]
		public System.Nullable<SymptomSeverity> Severity { get; set; }
		[JsonPropertyName ("srSymptoms")]
		public ICollection<SRSymptom_DTO> SrSymptoms { get; set; }
		[JsonPropertyName ("updated")]
		public System.Nullable<DateTime> Updated { get; set; }
		[JsonPropertyName ("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName ("classCode")]
		public override string ClassCode { get; set; } = "d1d11d5730e0da5c601c522f310ddb80";
	}
}

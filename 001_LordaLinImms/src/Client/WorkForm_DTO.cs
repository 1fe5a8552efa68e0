/*
 * Defines a work form: its name, description and categories, and the device types, contracts and
 * PM plans it is linked to. It also holds its revisions with one marked current, a disabled flag
 * and audit fields, and it is exchanged as camelCase JSON with its own class code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkForm data sent to and received from the cloud web API.
	/// </summary>
	public class WorkForm_DTO:EntityWithId_DTO,ICanBeDisabled,IHasLastModified,INamed
	{
		[JsonPropertyName("categories")]
		public ICollection<WorkFormCategory_DTO> Categories { get; set; }
		[JsonPropertyName("contracts")]
		public ICollection<ContractWorkForm_DTO> Contracts { get; set; }
		[JsonPropertyName("created")]
		public DateTime? Created { get; set; }
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy { get; set; }
		/// <summary>
		/// Holds a single revision, while Revisions holds the whole collection; work form data
		/// refers to a revision, not to this form.
		/// </summary>
		[JsonPropertyName("current")]
		public WorkFormRevision_DTO Current { get; set; }
		[JsonPropertyName("description")]
		public string Description { get; set; }
		[JsonPropertyName("deviceTypes")]
		public ICollection<WorkFormDeviceType_DTO> DeviceTypes { get; set; }
		/// <summary>
		/// Falls back to false when the JSON omits it.
		/// </summary>
		[JsonPropertyName("disabled")]
		public bool Disabled { get; set; }
		[JsonPropertyName("lastModified")]
		public DateTime? LastModified { get; set; }
		[JsonPropertyName("name")]
		public string Name { get; set; }
		[JsonPropertyName("pmPlanWorkForms")]
		public ICollection<PMPlanWorkForm_DTO> PmPlanWorkForms { get; set; }
		[JsonPropertyName("revisions")]
		public ICollection<WorkFormRevision_DTO> Revisions { get; set; }
		[JsonPropertyName("updated")]
		public DateTime? Updated { get; set; }
		[JsonPropertyName("updatedBy")]
		public User_DTO UpdatedBy { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "8d1612ed12feded433377af0ba287a54";
	}
}

/*
 * Holds one work form data record. It references the form revision it follows, a task, an SR, a WT
 * and a device, and it has a completion date, audit fields and a UUID. It implements the
 * last-modified and UUID interfaces.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for WorkFormData data sent to and received from the cloud web API.
	/// </summary>
	public class WorkFormData_DTO:EntityWithId_DTO,IHasLastModified,IHasUUID
	{
		[JsonPropertyName("created")]
		public DateTime? Created { get; set; }
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy { get; set; }
		/// <summary>
		/// Nullable, so the record stays without a completion date until one is set.
		/// </summary>
		[JsonPropertyName("dateCompleted")]
		public DateTime? DateCompleted { get; set; }
		[JsonPropertyName("device")]
		public Device_DTO Device { get; set; }
		[JsonPropertyName("lastModified")]
		public DateTime? LastModified { get; set; }
		/// <summary>
		/// Points to a specific revision rather than to the form itself, so the record is tied to
		/// that revision's definition.
		/// </summary>
		[JsonPropertyName("revision")]
		public WorkFormRevision_DTO Revision { get; set; }
		[JsonPropertyName("sr")]
		public SR_DTO Sr { get; set; }
		[JsonPropertyName("task")]
		public Task_DTO Task { get; set; }
		[JsonPropertyName("updated")]
		public DateTime? Updated { get; set; }
		[JsonPropertyName("uuid")]
		public String Uuid { get; set; }
		[JsonPropertyName("wt")]
		public WT_DTO Wt { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "c05ac2599da39e328ad08d7729364c26";
	}
}

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// Templates are used to define the set of devices and attributes that will be created when a user executes a Taskgroup to create a device (assembly). You may define nested sequences of templates that define a tree of devices and parent-child relationships.
	/// </summary>
    public class AssemblyTemplate_DTO : EntityWithId_DTO
    {
		
		public AssemblyTemplate_DTO() { }
		
		/// <summary>
		/// Set automatically when the templates is committed to the database for the first time. 
		/// </summary>
		[JsonPropertyName("created")]
		public DateTime? Created  { get; set; }
		
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy  { get; set; }
		
		/// <summary>
		/// Every template must be case with a type of device (aka "devicetype") that will be created when the template is committed to the database. No devicetype in IMMS (such as refrigerator) can have multiple templates attached to it, so given an IMMS devicetype, the template is always well defined and unique.
		/// </summary>
		[JsonPropertyName("deviceType")]
		public DeviceType_DTO DeviceType  { get; set; }
		
		/// <summary>
		/// The elements declared in this template. Elements are themselves defined as nested sub-trees of tye-types, attributes, messages, attachments and child relationships. You may create an entire family of dependent device types (aka a BOM) entirely from a single, hierarchically nested tree of elements.
		/// </summary>
		[JsonPropertyName("elements")]
		public ICollection<AssemblyTemplateElement_DTO> Elements  { get; set; }
		
		/// <summary>
		/// Revision is a non-nullable int, so a payload without it deserializes as 0.
		/// </summary>
		[JsonPropertyName("revision")]
		public int Revision  { get; set; }

		/// <summary>
		/// SingleLocation is a plain bool, so a missing JSON value reads as false.
		/// </summary>
		[JsonPropertyName("singleLocation")]
		public bool SingleLocation { get; set; }

        /// <summary>
        /// Overrides the class code inherited from EntityWithId_DTO. Each DTO type carries its own
        /// fixed value.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "94bcf38a89d729de52db1de8b748c228";
    }
}

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// An instantiated device constructed per the templates and library (i.e. the database). Contains only primitive attributes of a device/asset/part/SKU. Also contains links to bigger objects such as messages, containers, and attachments.
	/// </summary>
    public class AssetBase_DTO : HierarchicalObject_DTO<Asset_DTO>, IHasLastModified
    {
		
		/// <summary>
		/// Common base of Asset_DTO. The hierarchy is typed on Asset_DTO, so parents and children
		/// are full assets.
		/// </summary>
		public AssetBase_DTO() { }
		
		/// <summary>
		/// User the asset is currently assigned to.
		/// </summary>
		[JsonPropertyName("assignedTo")]
		public User_DTO AssignedTo  { get; set; }

		/// <summary>
		/// Condition code of the asset, typed by AssetConditionCode_DTO.
		/// </summary>
		[JsonPropertyName("conditionCode")]
		public AssetConditionCode_DTO ConditionCode { get; set; }

		/// <summary>
		/// User who gave the last confirmation recorded in Confirmed.
		/// </summary>
		[JsonPropertyName("confirmBy")]
		public User_DTO ConfirmBy { get; set; }
		
		/// <summary>
		/// Most recent date the user acknowledged they have possession or otherwise seen the asset (ie confirmation if they still have it).
		/// </summary>
		[JsonPropertyName("confirmed")]
		public DateTime? Confirmed  { get; set; }
		
		/// <summary>
		/// Key into the cost account where this asset was purchased / its cost is accounted.
		/// </summary>
		[JsonPropertyName("costCode")]
		public string CostCode  { get; set; }
		
		[JsonPropertyName("created")]
		public DateTime? Created  { get; set; }
		
		[JsonPropertyName("createdBy")]
		public User_DTO CreatedBy  { get; set; }
		
		/// <summary>
		/// Generic EAV values, held alongside the typed field collections on Asset_DTO.
		/// </summary>
		[JsonPropertyName("customFieldValues")]
		public IList<EavValue_DTO> CustomFieldValues  { get; set; }
		
		/// <summary>
		/// Devices linked to this asset.
		/// </summary>
		[JsonPropertyName("devices")]
		public ICollection<Device_DTO> Devices  { get; set; }
		
		[JsonPropertyName("expires")]
		public DateTime? Expires  { get; set; }
		
		[JsonPropertyName("job")]
		public string Job  { get; set; }
		
		/// <summary>
		/// Required by IHasLastModified. Nullable, so it can be absent.
		/// </summary>
		[JsonPropertyName("lastModified")]
		public DateTime? LastModified  { get; set; }

		/// <summary>
		/// LastStateUpdate and LastUpdate are separate records, one for state changes and one for
		/// general updates.
		/// </summary>
		[JsonPropertyName("lastStateUpdate")]
		public AssetStateUpdateRecord_DTO LastStateUpdate { get; set; }

		[JsonPropertyName("lastUpdate")]
		public AssetUpdate_DTO LastUpdate { get; set; }
		
		/// <summary>
		/// [NOT IMPLEMENTED] The tracked lease this asset is associated with.
		/// </summary>
		[JsonPropertyName("lease")]
		public Lease_DTO Lease  { get; set; }

		/// <summary>
		/// Leased and Purchased are independent plain bools, so both can be true at once. A missing
		/// value reads as false.
		/// </summary>
		[JsonPropertyName("leased")]
		public bool Leased { get; set; }

		[JsonPropertyName("location")]
		public Location_DTO Location { get; set; }

		[JsonPropertyName("manufactured")]
		public DateTime? Manufactured { get; set; }

		[JsonPropertyName("model")]
		public AssetModel_DTO Model { get; set; }
		
		[JsonPropertyName("owner")]
		public Organization_DTO Owner  { get; set; }
		
		/// <summary>
		/// Gets the remaining percent of a total SKU lot being tracked by this asset obj (note: this value is never set; it is calculated when objects are loaded by Hibernate).
		/// </summary>
		[JsonPropertyName("perSKURemain")]
		public float? PerSKURemain  { get; set; }
		
		[JsonPropertyName("purchase")]
		public Purchase_DTO Purchase  { get; set; }
		
		/// <summary>
		/// [NOT IMPLEMENTED] Set if the object is agreed to have been acquired via a purchase order. For example, for mobile carts, this field is not set, but the lease one is. If The lease contract gets replaced by a purchase contract, this field will be set. One or the other or both could be empty or set.
		/// </summary>
		[JsonPropertyName("purchased")]
		public bool Purchased  { get; set; }

		[JsonPropertyName("serialNum")]
		public string SerialNum { get; set; }

		/// <summary>
		/// Cumulative hours since machine first came to life.
		/// </summary>
		[JsonPropertyName("serviceHours")]
		public int? ServiceHours  { get; set; }
		
		/// <summary>
		/// The number of items in the validator life-time-SKU-consumable-pool (hidden attribute)
		/// </summary>
		[JsonPropertyName("skuCount")]
		public int? SkuCount  { get; set; }
		
		/// <summary>
		/// The remaining percentage of the total number of items in the validator life-time-SKU-consumable-pool (calculated; hidden attribute)
		/// </summary>
		[JsonPropertyName("skuFraction")]
		public float? SkuFraction  { get; set; }

		/// <summary>
		/// Current state of the asset.
		/// </summary>
		[JsonPropertyName("state")]
		public AssetState_DTO State { get; set; }

		[JsonPropertyName("tag")]
		public string Tag { get; set; }
		
		/// <summary>
		/// [NOT IMPLEMENTED]
		/// </summary>
		[JsonPropertyName("underWarranty")]
		public bool UnderWarranty  { get; set; }
		
		/// <summary>
		/// Notes submitted by the user after the last modification made on or to the asset.
		/// </summary>
		[JsonPropertyName("updateNotes")]
		public string UpdateNotes  { get; set; }
		
		/// <summary>
		/// Updated and UpdatedBy are sent as two separate fields, so nothing here keeps them in
		/// step.
		/// </summary>
		[JsonPropertyName("updated")]
		public DateTime? Updated  { get; set; }
		
		[JsonPropertyName("updatedBy")]
		public User_DTO UpdatedBy  { get; set; }
		
		/// <summary>
		/// Hours the component has been running in service (aka uptime, which is a calculated quantity in the system and not the same as serviceHours).
		/// </summary>
		[JsonPropertyName("usefulHours")]
		public int? UsefulHours  { get; set; }
		
		[JsonPropertyName("warranty")]
		public Warranty_DTO Warranty  { get; set; }

        /// <summary>
        /// Fixed class code for the base type. Subclasses override it.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "10f3242d1fd321c0f76c38026f17d6f8";
    }
}

using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// A device (aka asset, part, OEM, or SKU) in the system. Devices may be linked to other devices in a tree structure. An Asset may have attributes, linked messages/containers and files.
	/// </summary>
    public class Asset_DTO : AssetBase_DTO, ICanBeDisabled, IDescribed, INamed
    {
		
		public Asset_DTO() { }
		
		[JsonPropertyName("choiceFields")]
		public ICollection<AssetAttributeChoice_DTO> ChoiceFields  { get; set; }
		
		/// <summary>
		/// ConfirmationInterval, LeaseExpireInterval and WarrantyExpireInterval are nullable longs.
		/// Null means the interval was not sent, which is different from 0.
		/// </summary>
		[JsonPropertyName("confirmationInterval")]
		public long? ConfirmationInterval  { get; set; }

		/// <summary>
		/// ConfirmationStatus, LeaseStatus and WarrantyStatus are nullable enums. An absent value
		/// stays null instead of defaulting to the first enum member.
		/// </summary>
		[JsonPropertyName("confirmationStatus")]
		public AssetConfirmationStatus? ConfirmationStatus { get; set; }

		/// <summary>
		/// Past contract records, kept apart from the current Contracts.
		/// </summary>
		[JsonPropertyName("contractHistories")]
		public ICollection<AssetContractHistory_DTO> ContractHistories { get; set; }

		[JsonPropertyName("contracts")]
		public ICollection<AssetContract_DTO> Contracts { get; set; }

		[JsonPropertyName("doubleFields")]
		public ICollection<AssetAttributeDouble_DTO> DoubleFields { get; set; }

		[JsonPropertyName("fileFields")]
		public ICollection<AssetAttributeFile_DTO> FileFields { get; set; }
		
		[JsonPropertyName("leaseExpireInterval")]
		public long? LeaseExpireInterval  { get; set; }

		[JsonPropertyName("leaseStatus")]
		public AssetLeaseStatus? LeaseStatus { get; set; }

		[JsonPropertyName("longFields")]
		public ICollection<AssetAttributeLong_DTO> LongFields { get; set; }

		[JsonPropertyName("manufacturer")]
		public Organization_DTO Manufacturer { get; set; }
		
		/// <summary>
		/// If set to TRUE AND notify_devs_marked_for_purge is true, then the asset will be disposed per the agreement in the purge task and the user can no longer use the object/device. 
		/// </summary>
		[JsonPropertyName("markedForPurge")]
		public bool MarkedForPurge { get; set; }

		/// <summary>
		/// Server reference time sent with the asset. The derived service and useful-life values
		/// are read against it.
		/// </summary>
		[JsonPropertyName("now")]
		public DateTime? Now { get; set; }
		
		/// <summary>
		/// Percent life of the machine in service (aka uptime or updatedtime)
		/// </summary>
		[JsonPropertyName("serviceAgePercent")]
		public float? ServiceAgePercent  { get; set; }
		
		/// <summary>
		/// serviceEnd - now
		/// </summary>
		[JsonPropertyName("serviceEnd")]
		public DateTime? ServiceEnd  { get; set; }

		/// <summary>
		/// Service-life state, derived alongside ServiceStart, ServiceEnd and ServiceAgePercent.
		/// </summary>
		[JsonPropertyName("serviceLifetimeStatus")]
		public AssetConditionServiceLifetimeStatus? ServiceLifetimeStatus { get; set; }
		
		/// <summary>
		/// ServiceStart and ServiceUpdated are the dates that the service-life values are derived
		/// from.
		/// </summary>
		[JsonPropertyName("serviceStart")]
		public DateTime? ServiceStart  { get; set; }
		
		[JsonPropertyName("serviceUpdated")]
		public DateTime? ServiceUpdated  { get; set; }

		[JsonPropertyName("stringFields")]
		public ICollection<AssetAttributeString_DTO> StringFields { get; set; }

		[JsonPropertyName("timeFields")]
		public ICollection<AssetAttributeDatetime_DTO> TimeFields { get; set; }

		/// <summary>
		/// Asset type of this asset, as distinct from the device types used by templates.
		/// </summary>
		[JsonPropertyName("type")]
		public AssetType_DTO Type { get; set; }
		
		/// <summary>
		/// Percent estimated life of the machine in service (aka uptime or updatedtime)
		/// </summary>
		[JsonPropertyName("usefulAgePercent")]
		public float? UsefulAgePercent  { get; set; }
		
		/// <summary>
		/// serviceEnd - now
		/// </summary>
		[JsonPropertyName("usefulEnd")]
		public DateTime? UsefulEnd  { get; set; }

		/// <summary>
		/// Useful-life state, derived alongside UsefulStart, UsefulEnd and UsefulAgePercent.
		/// </summary>
		[JsonPropertyName("usefulLifetimeStatus")]
		public AssetConditionUsefulLifetimeStatus? UsefulLifetimeStatus { get; set; }
		
		/// <summary>
		/// UsefulStart and UsefulUpdated are the dates that the useful-life values are derived
		/// from.
		/// </summary>
		[JsonPropertyName("usefulStart")]
		public DateTime? UsefulStart  { get; set; }
		
		[JsonPropertyName("usefulUpdated")]
		public DateTime? UsefulUpdated  { get; set; }
		
		/// <summary>
		/// seconds since the component was placed into service 
		/// </summary>
		[JsonPropertyName("warrantyExpireInterval")]
		public long? WarrantyExpireInterval  { get; set; }

		[JsonPropertyName("warrantyStatus")]
		public AssetWarrantyState? WarrantyStatus { get; set; }

        /// <summary>
        /// Fixed class code. Asset_MDTO overrides it with its own value.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5bcd56c912e1ef19d90fcb015b421a33";
    }
}

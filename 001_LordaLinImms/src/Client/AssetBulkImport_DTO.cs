using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Temporarily holds the XLS records of an asset import for review.
    /// </summary>
    public class AssetBulkImport_DTO : BulkImport_DTO
    {
		/// <summary>
		/// Bulk import of assets with defaults for the assets it creates. Built on BulkImport_DTO.
		/// </summary>
		public AssetBulkImport_DTO() { }
		
		/// <summary>
		/// The default device condition code (aka health-code) to be assigned to assets created with this BulkImport (e.g. "Poor"). This field is used if either the XLS sheet attribute doesn't define one or it defines one that is not permitted by the parent 'ManagedTaskTemplateGroup' that set the XLS imm import flag. The health code is set to NULL if it is set to a value not permitted by the 'imported_device_condition_code' hash on the parent 'ManagedTaskTemplateGroup' that set the XLS 'import_xls_immedidately' flag. A value not permitted is one be be outside the range defined by the @MARInventory/documents/A094QTRCondition of BAD to GOOD.
		/// </summary>
		[JsonPropertyName("conditionCode")]
		public AssetConditionCode_DTO ConditionCode  { get; set; }
		
		/// <summary>
		/// Contracts associated with the assets of this import.
		/// </summary>
		[JsonPropertyName("contracts")]
		public ICollection<Contract_DTO> Contracts  { get; set; }
		
		/// <summary>
		/// The default device state (aka device sub-condition or per-device "quality" structured enumeration set) to be assigned to an asset created by this BulkImport (e.g. "New"). It is used iff the XLS sheet (or cell) attribte contimg an enum doesn't define one or it defines one that is not permitted by the immport_device_state hash on the parent 'ManagedTaskTemplateGroup' that set the XLS 'import_xls_immedidately' flag. The state is set to NULL if it is set to a value not permitted by the 'imported_device_state' hash on the parent 'ManagedTaskTemplateGroup' that set the XLS 'import_xls_immedidately' flag. A value is not permitted if it is is not in the @MARInventory/documents/A094QTRCondition document.
		/// </summary>
		[JsonPropertyName("defaultState")]
		public AssetState_DTO DefaultState  { get; set; }
		
		/// <summary>
		/// Location associated with this import, held as Location_DTO.
		/// </summary>
		[JsonPropertyName("location")]
		public Location_DTO Location  { get; set; }
		
		/// <summary>
		/// Flag to permit the actual assembly's device to be marked for physical destruction (aka "purge") per the ManagedTask 'when_to_purge' flag. This situation can occur when a container/accessory device (e.g. a SKU that has a finite number of pills in it such as a blood pressure cuff) has its usefulness expire (e.g. a kit containing N pills can't be given to a patient beyond its P-month expiration). This flag is set upon creation of the device (aka "item", "asset").
		/// </summary>
		[JsonPropertyName("markedForPurge")]
		public bool MarkedForPurge  { get; set; }

        /// <summary>
        /// Fixed class code for this bulk import type.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5ff22dd6ad9395dea7d69e5e842a38cd";
    }
}

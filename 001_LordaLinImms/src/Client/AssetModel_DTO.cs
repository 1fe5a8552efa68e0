/*
 * Full JSON shape of an asset model, built on the SKU base. Custom attribute values arrive in six
 * typed collections, one per value kind, and each element carries its own asset model reference.
 * Related records such as assets, budget items, manufacturer, type and users are nested as whole
 * DTOs rather than as ids. Name, Description, Disabled, LastModified and Uuid are declared here
 * next to the five interfaces the class lists.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetModel_DTO : SKU_DTO, ICanBeDisabled, IDescribed, IHasLastModified, IHasUUID, INamed
    {
        /// <summary>
        /// Collections stay null unless the JSON supplies them or a caller assigns one, so code
        /// that reads them has to check for null first.
        /// </summary>
        [JsonPropertyName("assets")]
        public System.Collections.Generic.ICollection<Asset_DTO> Assets { get; set; }

        [JsonPropertyName("avgPrice")]
        public Price_DTO AvgPrice { get; set; }

        [JsonPropertyName("budgetItems")]
        public System.Collections.Generic.ICollection<BudgetItem_DTO> BudgetItems { get; set; }

        [JsonPropertyName("choiceFields")]
        public System.Collections.Generic.ICollection<AssetModelAttributeChoice_DTO> ChoiceFields { get; set; }


        [JsonPropertyName("clearName")]
        public string ClearName { get; set; }

        /// <summary>
        /// The date fields are nullable, so a missing or null JSON value leaves them null rather
        /// than DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("created")]
        public System.DateTime? Created { get; set; }

        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        /// <summary>
        /// This is a non-nullable bool, so an absent JSON property leaves it false, while an
        /// explicit JSON null makes System.Text.Json deserialization fail.
        /// </summary>
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }

        [JsonPropertyName("doubleFields")]
        public System.Collections.Generic.ICollection<AssetModelAttributeDouble_DTO> DoubleFields { get; set; }

        [JsonPropertyName("endOfSales")]
        public System.DateTime? EndOfSales { get; set; }

        [JsonPropertyName("endOfSupport")]
        public System.DateTime? EndOfSupport { get; set; }

        [JsonPropertyName("fileFields")]
        public System.Collections.Generic.ICollection<AssetModelAttributeFile_DTO> FileFields { get; set; }

        [JsonPropertyName("insCost")]
        public Price_DTO InsCost { get; set; }

        [JsonPropertyName("lastModified")]
        public System.DateTime? LastModified { get; set; }

        [JsonPropertyName("longFields")]
        public System.Collections.Generic.ICollection<AssetModelAttributeLong_DTO> LongFields { get; set; }

        /// <summary>
        /// The three composite strings are plain data here; nothing in this class builds or
        /// refreshes them from Name, Manufacturer or Since.
        /// </summary>
        [JsonPropertyName("makeModelComposite")]
        public string MakeModelComposite { get; set; }

        [JsonPropertyName("manufacturer")]
        public Organization_DTO Manufacturer { get; set; }

        [JsonPropertyName("modelDimensions")]
        public Dimensions_DTO ModelDimensions { get; set; }

        [JsonPropertyName("modelMakeComposite")]
        public string ModelMakeComposite { get; set; }

        [JsonPropertyName("modelSinceComposite")]
        public string ModelSinceComposite { get; set; }

        [JsonPropertyName("modelWeight")]
        public Weight_DTO ModelWeight { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// The lifetime, warranty and similar-count values are nullable ints, and no unit is stated
        /// for them in this class.
        /// </summary>
        [JsonPropertyName("serviceLifetime")]
        public int? ServiceLifetime { get; set; }

        [JsonPropertyName("similarCount")]
        public int? SimilarCount { get; set; }

        [JsonPropertyName("since")]
        public System.DateTime? Since { get; set; }

        [JsonPropertyName("stringFields")]
        public System.Collections.Generic.ICollection<AssetModelAttributeString_DTO> StringFields { get; set; }

        [JsonPropertyName("timeFields")]
        public System.Collections.Generic.ICollection<AssetModelAttributeDatetime_DTO> TimeFields { get; set; }

        /// <summary>
        /// Type reuses the full AssetType_DTO, which in turn nests a budget category and an asset
        /// category.
        /// </summary>
        [JsonPropertyName("type")]
        public AssetType_DTO Type { get; set; }

        [JsonPropertyName("updateNotes")]
        public string UpdateNotes { get; set; }

        [JsonPropertyName("updated")]
        public System.DateTime? Updated { get; set; }

        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }

        [JsonPropertyName("usefulLifetime")]
        public int? UsefulLifetime { get; set; }

        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }

        [JsonPropertyName("warranty")]
        public int? Warranty { get; set; }

        /// <summary>
        /// This is the default class code for a new instance; AssetModel_MDTO overrides it again
        /// with its own code.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "689d5437fcb63b841ccf38189b0f53ec";
    }
}

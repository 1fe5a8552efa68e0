using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// The root of an attribute (e.g. "dimensions"). An EAV metatype that names names an attribute defining a key-value schema (i.e. an attribute_exlink definition) and is associated to a value when there is one (e.g. "length" and its value "19", which are ea, av).
	/// </summary>
    public class AssetAttribute_DTO : EavAttribute_DTO
    {
		
		/// <summary>
		/// Asset-specific attribute that adds contracts and history files to the base EAV
		/// attribute.
		/// </summary>
		public AssetAttribute_DTO() { }
		
		[JsonPropertyName("contracts")]
		public ICollection<AssetAttributeContract_DTO> Contracts  { get; set; }
		
		[JsonPropertyName("historyFiles")]
		public ICollection<AssetHistoryFile_DTO> HistoryFiles  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2c908e5f699e4febc624e67cd38d3642";
    }
}

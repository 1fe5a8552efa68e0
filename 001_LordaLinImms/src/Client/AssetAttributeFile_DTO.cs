using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// A file associates an attachment (file, media blob, etc) with an <code>imms.server.attributable.entity.Attributable</code>
	/// </summary>
    public class AssetAttributeFile_DTO : EavFile_DTO
    {
		
		/// <summary>
		/// File value that belongs to an asset.
		/// </summary>
		public AssetAttributeFile_DTO() { }
		
		/// <summary>
		/// Owning asset, which mirrors this entry in FileFields. Together the two references form a
		/// cycle in the object graph.
		/// </summary>
		[JsonPropertyName("asset")]
		public Asset_DTO Asset  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8b913786e223102a9cb62f5c335a746e";
    }
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO representing a thumbnail image associated to an update file.
	/// </summary>
	public class UpdateFileThumbnail_DTO:Thumbnail_DTO
	{
		/// <summary>
		/// Back-reference to the file this thumbnail depicts; serializing both directions can
		/// produce a cycle.
		/// </summary>
		[JsonPropertyName("thumbnailFor")]
		public UpdateFile_DTO ThumbnailFor { get; set; }
		[JsonPropertyName("classCode")]
		public override string ClassCode { get; set; } = "3dd5fe8605f7e808f83d5c470744f20a";
	}
}

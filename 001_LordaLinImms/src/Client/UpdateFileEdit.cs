using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO representing a change to a file added to a Root update.
	/// </summary>
	public class UpdateFileEdit:EntityEditAction<UpdateFile_DTO>
	{
		/// <summary>
		/// Id of the update the edited file belongs to; zero if never set.
		/// </summary>
		[JsonPropertyName("updateId")]
		public long UpdateId { get; set; }
	}
}

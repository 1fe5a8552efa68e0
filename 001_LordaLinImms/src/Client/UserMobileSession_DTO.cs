using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for UserMobileSession data sent to and received from the cloud web API.
	/// </summary>
	public class UserMobileSession_DTO:IClassCode
	{
		/// <summary>
		/// Identifies the installed app that the device token belongs to.
		/// </summary>
		[JsonPropertyName("mobileApplicationId")]
		public string MobileApplicationId { get; set; }
		[JsonPropertyName("mobileDeviceToken")]
		public string MobileDeviceToken { get; set; }
		/// <summary>
		/// Virtual so subclasses can replace the fixed code the service reads.
		/// </summary>
		[JsonPropertyName("classCode")]
		public virtual string ClassCode { get; set; } = "e22636cf2b93edf3e6a6aa89b6739649";
	}
}

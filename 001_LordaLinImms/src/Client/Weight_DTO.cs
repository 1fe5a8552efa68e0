using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for Weight data sent to and received from the cloud web API.
	/// </summary>
	public class Weight_DTO:IClassCode
	{
		/// <summary>
		/// Null units leave the weight without a scale, so the number alone cannot be compared.
		/// </summary>
		[JsonPropertyName("units")]
		public MeasureUnit? Units { get; set; }
		/// <summary>
		/// Single precision, so very large or finely divided weights lose digits.
		/// </summary>
		[JsonPropertyName("weight")]
		public float? Weight { get; set; }
		[JsonPropertyName("classCode")]
		public virtual string ClassCode { get; set; } = "3c4a7aecf3ca646148f258706ad97b6d";
	}
}

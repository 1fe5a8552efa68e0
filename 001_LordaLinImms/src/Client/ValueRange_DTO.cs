using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
	/// <summary>
	/// DTO for holding attribute value ranges data sent to and received from the cloud web API.
	/// </summary>
	public class ValueRange_DTO : IClassCode
	{
		/// <summary>
		/// Allowed values when the attribute is a choice; ranges and patterns describe other kinds.
		/// </summary>
		[JsonPropertyName("choices")]
		public ICollection<AttributeChoice_DTO> Choices { get; set; }
		/// <summary>
		/// Bounds travel as strings so one shape fits numbers and dates; the reader must parse them
		/// by attribute type.
		/// </summary>
		[JsonPropertyName("max")]
		public string Max { get; set; }
		[JsonPropertyName("min")]
		public string Min { get; set; }
		/// <summary>
		/// Pattern a value must match, with RegexMessage as the text shown when it does not.
		/// </summary>
		[JsonPropertyName("regex")]
		public string Regex { get; set; }
		[JsonPropertyName("regexMessage")]
		public string RegexMessage { get; set; }
		[JsonPropertyName("classCode")]
		public virtual string ClassCode { get; set; } = "c700c3bfc569c19187a495e9fde0141a";
	}
}

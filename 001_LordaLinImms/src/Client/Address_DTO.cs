/*
 * Holds a postal address as a JSON data object. Each property maps to a camelCase JSON key through
 * JsonPropertyName, and ClassCode carries a fixed marker string by default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class Address_DTO : IClassCode
    {
		
		public Address_DTO() { }
		
		
		[JsonPropertyName("address1")]
		public string Address1  { get; set; }
		
		[JsonPropertyName("address2")]
		public string Address2  { get; set; }
		
		[JsonPropertyName("city")]
		public string City  { get; set; }
		
		[JsonPropertyName("country")]
		public InternationalCountry? Country  { get; set; }
		
		[JsonPropertyName("region")]
		public InternationalRegion? Region  { get; set; }
		
		[JsonPropertyName("region2")]
		public string Region2  { get; set; }
		
		/// <summary>
		/// Nullable, so a missing or null "validated" value stays distinct from false.
		/// </summary>
		[JsonPropertyName("validated")]
		public bool? Validated  { get; set; }
		
		[JsonPropertyName("zipCode")]
		public string ZipCode  { get; set; }

        /// <summary>
        /// Virtual so derived types can supply their own marker, and the setter lets incoming JSON
        /// overwrite the default.
        /// </summary>
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "0e11aca7fef560c28939b3777212cb02";
    }
}

using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
	/// The root of an attribute (e.g. "dimensions"). An EAV metatype that names names an attribute defining a key-value schema (i.e. an attribute_exlink definition) and is associated to a value when there is one (e.g. "length" and its value "19", which are ea, av).
	/// </summary>
    public class AssetAttribute_MDTO : AssetAttribute_DTO
    {
		
		/// <summary>
		/// Asset attribute extended with the Global flag.
		/// </summary>
		public AssetAttribute_MDTO() { }
		
		/// <summary>
		/// A plain bool, so a payload without it reads as false.
		/// </summary>
		[JsonPropertyName("global")]
		public bool Global  { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "e2edbc163cd24d9c94b8cbb03a2a25bd";
    }
}

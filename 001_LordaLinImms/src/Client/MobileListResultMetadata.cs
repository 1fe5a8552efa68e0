using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// One metadata entry of a mobile list reply; the app reads none of it.
    /// </summary>
    public class MobileListResultMetadata
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("lastModified")]
        public long? LastModified { get; set; }
    }
}

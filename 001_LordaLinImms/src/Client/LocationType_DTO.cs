/*
 * Location type: its name, whether it can be a root, an optional geolocation type, the types
 * allowed as its parent, and its attributes. Its fixed class code makes a reply read back as this
 * type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of LocationType.
    /// </summary>
    public class LocationType_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "869b0791d690ec905ba2a5c628bfa7df";
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        [JsonPropertyName("canBeRoot")]
        public bool CanBeRoot { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null rather than taking the enum's zero member.
        /// </summary>
        [JsonPropertyName("geolocationType")]
        public GeolocationType? GeolocationType { get; set; }
        /// <summary>
        /// Refers to the same type, so parent types can nest. Each entry is read as the DTO its
        /// class code names.
        /// </summary>
        [JsonPropertyName("allowedParents")]
        public IList<LocationType_DTO> AllowedParents { get; set; }
        [JsonPropertyName("attributes")]
        public IList<LocationTypeAttribute_DTO> Attributes { get; set; }
    }
}

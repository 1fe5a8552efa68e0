/*
 * Person record that carries address, contact information, an address geolocation, the parts of
 * the name, a person type and time zone settings over the inherited id. Its fixed class code makes
 * a reply read back as this type.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of PersonBase.
    /// </summary>
    public class PersonBase_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f7d33660087ada0b39347cb5a40019e1";
        [JsonPropertyName("address")]
        public Address_DTO Address { get; set; }
        [JsonPropertyName("contactInfo")]
        public ContactInfo_DTO ContactInfo { get; set; }
        [JsonPropertyName("addressGeolocation")]
        public Geolocation_DTO AddressGeolocation { get; set; }
        /// <summary>
        /// FullName and FullNameOnly both come from the server as given. Nothing here builds them
        /// from FirstName, MiddleName and LastName.
        /// </summary>
        [JsonPropertyName("fullName")]
        public string FullName { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("firstName")]
        public string FirstName { get; set; }
        [JsonPropertyName("fullNameOnly")]
        public string FullNameOnly { get; set; }
        [JsonPropertyName("lastName")]
        public string LastName { get; set; }
        [JsonPropertyName("middleName")]
        public string MiddleName { get; set; }
        /// <summary>
        /// Plain text, not an enum, so any value is accepted when read.
        /// </summary>
        [JsonPropertyName("personType")]
        public string PersonType { get; set; }
        [JsonPropertyName("salutation")]
        public string Salutation { get; set; }
        [JsonPropertyName("suffix")]
        public string Suffix { get; set; }
        /// <summary>
        /// TimeZone is a string kept as sent. The serializer does not parse or check it.
        /// </summary>
        [JsonPropertyName("timeZone")]
        public string TimeZone { get; set; }
        /// <summary>
        /// Missing reads as false. With the default settings it is always written.
        /// </summary>
        [JsonPropertyName("useEntityTimeZone")]
        public bool UseEntityTimeZone { get; set; }
    }
}

/*
 * Carries one contact verification as JSON, each property bound to a fixed camelCase key. It links
 * a person and a point of contact, and holds a challenge string with an attempt count, a
 * destination, a description, and state and type enums.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of ContactVerification.
    /// </summary>
    public class ContactVerification_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// Overrides the base class code with this type's fixed literal, so a new instance
        /// serializes with it unless something assigns another value.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a46da093099b496157f347033bebcc30";
        [JsonPropertyName("challenge")]
        public string Challenge { get; set; }
        [JsonPropertyName("challengeAttempts")]
        public int ChallengeAttempts { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("destination")]
        public string Destination { get; set; }
        [JsonPropertyName("person")]
        public Person_DTO Person { get; set; }
        [JsonPropertyName("poc")]
        public PointOfContact_DTO Poc { get; set; }
        /// <summary>
        /// State and Type are nullable enums, so a missing or null JSON value leaves them null
        /// rather than the enum's zero member.
        /// </summary>
        [JsonPropertyName("state")]
        public ContactState? State { get; set; }
        [JsonPropertyName("type")]
        public ContactType? Type { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}

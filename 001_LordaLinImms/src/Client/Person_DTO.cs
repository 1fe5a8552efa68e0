/*
 * Person record that adds three verification collections to the person base and sets its own class
 * code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class Person_DTO : PersonBase_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "c495d5d28c3d87bbe9ca9be1756420af";
        public Person_DTO() : base() { }
        /// <summary>
        /// Kept as three separate lists under their own JSON names; MobileVerification_DTO extends
        /// ContactVerification_DTO, so mobile entries have a typed list of their own next to the
        /// general contact list.
        /// </summary>
        [JsonPropertyName("contactVerifications")]
        public ICollection<ContactVerification_DTO> ContactVerifications { get; set; }
        [JsonPropertyName("emailVerifications")]
        public ICollection<EmailVerification_DTO> EmailVerifications { get; set; }
        /// <summary>
        /// Null after construction until set or filled from JSON.
        /// </summary>
        [JsonPropertyName("mobileVerifications")]
        public ICollection<MobileVerification_DTO> MobileVerifications { get; set; }
    }
}

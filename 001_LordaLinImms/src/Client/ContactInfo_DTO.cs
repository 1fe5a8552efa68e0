/*
 * Carries contact details as JSON: two email addresses, fax, mobile, pager, phone, text message
 * and website. Because it implements IClassCode, ClassCodeConverterFactory can read and write it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of ContactInfo.
    /// </summary>
    public class ContactInfo_DTO : IClassCode
    {
        /// <summary>
        /// Virtual, so a derived type can supply its own code. When written through
        /// ClassCodeConverterFactory, this value goes out first, and a null value omits classCode.
        /// </summary>
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "85d0ed8ff6bcbe3ada8c346388e82256";
        [JsonPropertyName("email")]
        public string Email { get; set; }
        [JsonPropertyName("email2")]
        public string Email2 { get; set; }
        [JsonPropertyName("fax")]
        public string Fax { get; set; }
        [JsonPropertyName("mobile")]
        public string Mobile { get; set; }
        [JsonPropertyName("pager")]
        public string Pager { get; set; }
        [JsonPropertyName("phone")]
        public string Phone { get; set; }
        [JsonPropertyName("textMessage")]
        public string TextMessage { get; set; }
        [JsonPropertyName("webSite")]
        public string WebSite { get; set; }
    }
}

/*
 * Settings for one sign-in provider: its name, order, type, visibility and disabled flag, rules
 * for matching external user ids and certificate names, free-form properties, and flags plus a
 * policy for creating and reactivating users.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AuthenticationProvider_DTO : EntityWithId_DTO, INamed
    {
        [JsonPropertyName("autoCreateUser")]
        public bool AutoCreateUser { get; set; }

        [JsonPropertyName("convertInactiveToNoLogin")]
        public bool ConvertInactiveToNoLogin { get; set; }

        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }

        /// <summary>
        /// The hint and the regex are stored as plain strings; nothing in this class compiles or
        /// checks the pattern.
        /// </summary>
        [JsonPropertyName("externalUserIdHint")]
        public string ExternalUserIdHint { get; set; }

        [JsonPropertyName("externalUserIdRegex")]
        public string ExternalUserIdRegex { get; set; }

        [JsonPropertyName("externalUserSystem")]
        public ExternalUserSystem? ExternalUserSystem { get; set; }

        [JsonPropertyName("invisible")]
        public bool Invisible { get; set; }

        [JsonPropertyName("logoutUrl")]
        public string LogoutUrl { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        /// <summary>
        /// Order is a non-nullable int, so a provider with no order in the JSON gets 0.
        /// </summary>
        [JsonPropertyName("order")]
        public int Order { get; set; }

        /// <summary>
        /// Each entry is a pattern string kept exactly as given; the list is null unless the JSON
        /// supplies it.
        /// </summary>
        [JsonPropertyName("pkiCnRegEx")]
        public System.Collections.Generic.ICollection<string> PkiCnRegEx { get; set; }

        /// <summary>
        /// Key-value settings are kept as strings; a missing JSON object leaves the dictionary
        /// null.
        /// </summary>
        [JsonPropertyName("properties")]
        public System.Collections.Generic.IDictionary<string, string> Properties { get; set; }

        [JsonPropertyName("reactivationPolicy")]
        public AccountReactivationPolicy? ReactivationPolicy { get; set; }

        [JsonPropertyName("type")]
        public AuthenticationType? Type { get; set; }

        [JsonPropertyName("userPrompt")]
        public string UserPrompt { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8fdfbbfa7f89d3ce67329d388af9a415";
    }
}

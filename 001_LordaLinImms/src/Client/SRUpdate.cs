/*
 * Update action for service requests that binds EntityUpdateAction to the SR mobile, attribute and
 * update types.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: fa7278f268abc01c2f5eb75a6f13411b

namespace LordaLin.Imms.Client;
public class SRUpdate : EntityUpdateAction<SR_MDTO, SRAttributeString_DTO, SRAttributeLong_DTO, SRAttributeDouble_DTO, SRAttributeChoice_DTO, SRAttributeDatetime_DTO, SRAttributeFile_DTO, SRUpdate_MDTO>
{
    /// <summary>
    /// When this flag is absent from the JSON, it keeps the bool default of false.
    /// </summary>
    [JsonPropertyName("updateCommentOnly")]
    public bool UpdateCommentOnly { get; set; }
}

/*
 * Closes the generic entity update action over WT_MDTO, the EAV value DTOs and WTUpdate_DTO, and
 * adds a commentOnly flag.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTUpdate : EntityUpdateAction<WT_MDTO, EavString_DTO, EavLong_DTO, EavDouble_DTO, EavChoiceValue_DTO, EavDatetime_DTO, EavFile_DTO, WTUpdate_DTO>
    {
        /// <summary>
        /// Defaults to false when the JSON omits it.
        /// </summary>
        [JsonPropertyName("commentOnly")]
        public bool CommentOnly{ get; set; }
    }

}

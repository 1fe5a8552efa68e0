/*
 * An EavFile_DTO with only its ClassCode default replaced; incoming JSON may overwrite it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormValueFile_DTO : EavFile_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8fd46e9d5fed5ee2d991bb1d07bae43a";
    }
}

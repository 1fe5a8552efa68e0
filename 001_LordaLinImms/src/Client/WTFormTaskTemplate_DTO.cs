/*
 * Specializes FormTaskTemplate_DTO only by giving ClassCode, written as "classCode" in JSON, its
 * own default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WTFormTaskTemplate_DTO : FormTaskTemplate_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b7b673ddf2b128102a0f274e8f56e20d";
    }
}

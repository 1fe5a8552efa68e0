/*
 * Specializes FormTaskSetTemplate_DTO only by giving ClassCode, serialized as "classCode", its own
 * default.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WTFormTaskSetTemplate_DTO : FormTaskSetTemplate_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "96a7c118688f0c906521475eb4b77d33";
    }
}

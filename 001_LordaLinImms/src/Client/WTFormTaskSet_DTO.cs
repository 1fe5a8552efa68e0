/*
 * Specializes FormTaskSet_DTO only by overriding ClassCode with its own default value.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WTFormTaskSet_DTO : FormTaskSet_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "3001dfb976462f8a2187d0912fc711b0";
    }
}

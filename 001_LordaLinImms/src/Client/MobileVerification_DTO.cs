/*
 * Contact verification record that adds no fields and carries its own class code default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class MobileVerification_DTO : ContactVerification_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b0c7e84b580753fc63eb184b8015114f";
        public MobileVerification_DTO() : base() { }
    }
}

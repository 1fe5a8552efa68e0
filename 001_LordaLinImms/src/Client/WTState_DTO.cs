/*
 * Entity state DTO whose only change is a fixed default for the overridden class code.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTState_DTO : EntityState_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "028d8cbe937434559bcac8fcc1fd4053";
    }

}

/*
 * An EavLong_DTO with only its ClassCode default replaced; incoming JSON may overwrite it.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormValueLong_DTO : EavLong_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "09eeb17a27156390b6d3dfac1b7372fb";
    }
}

/*
 * Adds a set template to the form task template DTO, serialized under the key formTaskSetTemplate.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTFormTaskTemplate_VDTO : WTFormTaskTemplate_DTO
    {
        [JsonPropertyName("formTaskSetTemplate")]
        public WTFormTaskSetTemplate_DTO FormTaskSetTemplate{ get; set; }
    }

}

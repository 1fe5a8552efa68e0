/*
 * A parallel section shape built on GenericDescribed_PDTO, with an order number, parent and
 * sub-sections of the same type, and fields as EavAttribute_PDTO entries. It declares no
 * ClassCode.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormSection_PDTO : GenericDescribed_PDTO
    {
        [JsonPropertyName("orderNum")]
        public int OrderNum { get; set; }
        [JsonPropertyName("parentSection")]
        public WorkFormSection_PDTO ParentSection { get; set; }
        [JsonPropertyName("subSections")]
        public ICollection<WorkFormSection_PDTO> SubSections { get; set; }
        [JsonPropertyName("workFormFields")]
        public ICollection<EavAttribute_PDTO> WorkFormFields { get; set; }
    }
}

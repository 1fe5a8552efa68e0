/*
 * Company, division and number of an organization, all as text. It has no id, implements
 * IClassCode directly, and keeps its class code virtual for derived types.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of OrganizationStructure.
    /// </summary>
    public class OrganizationStructure_DTO : IClassCode
    {
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "55fa922b003473c240f74c3743ecccd7";
        [JsonPropertyName("company")]
        public string Company { get; set; }
        [JsonPropertyName("division")]
        public string Division { get; set; }
        [JsonPropertyName("number")]
        public string Number { get; set; }
    }
}

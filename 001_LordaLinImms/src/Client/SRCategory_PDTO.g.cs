using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRCategory_PDTO: SR Category. SR Category.
    /// </summary>
    /// <generated />
    public class SRCategory_PDTO : GenericDescribed_PDTO
    {
        /// <summary>
        /// SRCategory.type: Type.
        /// The type of category.
        /// </summary>
        /// <generated />
        [JsonPropertyName("type")]
        public string Type { get; set; }

        /// <summary>
        /// SRCategory_PDTO.SRCategory_PDTO().
        /// </summary>
        /// <generated />
        public SRCategory_PDTO()
        {
        }
    }
}

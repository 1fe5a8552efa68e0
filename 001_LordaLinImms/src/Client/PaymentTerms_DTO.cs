/*
 * Payment terms: only a name over the inherited id, with its own fixed class code.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of PaymentTerms.
    /// </summary>
    public class PaymentTerms_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "7fc3d56c660e3cd63a0c99bd761a58df";
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}

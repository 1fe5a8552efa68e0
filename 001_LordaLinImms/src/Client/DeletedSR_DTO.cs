/*
 * Extends the deletion record with the contract and number of the removed SR, keeping the
 * inherited deleted time, user and uuid.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeletedSR.
    /// </summary>
    public class DeletedSR_DTO : DeletedEntity_DTO
    {
        /// <summary>
        /// Replaces DeletedEntity_DTO's default class code with this subtype's.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "12a5642ee5c6ec82d0e6aee57373ea0a";
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }
        [JsonPropertyName("number")]
        public string Number { get; set; }
    }
}

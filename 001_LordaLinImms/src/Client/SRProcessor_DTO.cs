/*
 * Extends AutoProcessor_DTO with a contract and a contract-template flag.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRProcessor_DTO : AutoProcessor_DTO
    {
        #region Members

        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }

        /// <summary>
        /// Non-nullable bool; reads false when the JSON omits it.
        /// </summary>
        [JsonPropertyName("contractTemplate")]
        public bool ContractTemplate { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "ddccc4d6452fed446b435d8cb0b1be17";
        #endregion
    }
}

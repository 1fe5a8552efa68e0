/*
 * Holds a contract's template for SR numbers as JSON: a pattern enum, a date format enum, and
 * integer start and length values.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of ContractSRTemplate.
    /// </summary>
    public class ContractSRTemplate_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "40329e2005df0dc6ee69fef5c950d842";
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }
        [JsonPropertyName("datePattern")]
        public DatePatternFormat? DatePattern { get; set; }
        /// <summary>
        /// Length and Start are plain ints, so an absent JSON value reads as 0, while the two
        /// nullable pattern enums read as null instead.
        /// </summary>
        [JsonPropertyName("length")]
        public int Length { get; set; }
        [JsonPropertyName("srPattern")]
        public SRTemplatePattern? SrPattern { get; set; }
        [JsonPropertyName("start")]
        public int Start { get; set; }
    }
}

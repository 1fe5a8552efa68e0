/*
 * Extends LogicalState_DTO with a nullable SR logical state type.
 */
using System;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRLogicalState_DTO : LogicalState_DTO
    {
        #region Members

        /// <summary>
        /// Null when the JSON omits type.
        /// </summary>
        [JsonPropertyName("type")]
        public SRLogicalStateType? Type { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "fba5d2a26cbc9cda8e34f13900219520";
        #endregion
    }
}

/*
 * Extends FormTask_DTO with the SR the task belongs to, plus its own fixed classCode.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTask_DTO : FormTask_DTO
    {
        #region Members

        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "921279a2529509fb502f399f34edec5c";
        #endregion
    }
}

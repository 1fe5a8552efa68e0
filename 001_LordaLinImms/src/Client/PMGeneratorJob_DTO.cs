/*
 * Job state record for a PM generator run that adds an optional due date and the rule ids it
 * covers.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class PMGeneratorJob_DTO : JobState_DTO
    {
        [JsonPropertyName("dueDate")]
        public System.Nullable<DateTime> DueDate { get; set; }
        /// <summary>
        /// Rule ids are held as one string rather than a collection, so splitting them is left to
        /// the code that reads it.
        /// </summary>
        [JsonPropertyName("ruleIds")]
        public string RuleIds { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "0d31e7ac0bb6be4004113efaf55c965e";
        public PMGeneratorJob_DTO() : base() { }
    }
}

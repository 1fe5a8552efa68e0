/*
 * Records a field behavior bound to an SR state and to a state-machine link, as its own entity
 * with an id. Behavior and field are nullable enums that may arrive unset.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryStateFieldBehavior_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("behavior")]
        public FieldBehavior? Behavior { get; set; }

        [JsonPropertyName("field")]
        public SRField? Field { get; set; }

        [JsonPropertyName("state")]
        public SRState_DTO State { get; set; }

        /// <summary>
        /// Carries the state-machine link alongside State, so the behavior is tied to that pair and
        /// not to the state on its own.
        /// </summary>
        [JsonPropertyName("stateMachineLink")]
        public SRStateMachineLink_DTO StateMachineLink { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "69c60f07ab6699a424f60473ce115d87";
        #endregion
    }
}

using LordaLin.Imms.Client;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAssignee_DTO: SR Assignee. SR Assignee.
    /// </summary>
    /// <generated />
    public class SRAssignee_DTO : Assignee_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "54008758e7b4a8ba68a4736f46074d32";

        /// <summary>
        /// SRAssignee.sr: SR.
        /// SR for this assignee.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        /// <summary>
        /// SRAssignee_DTO.SRAssignee_DTO().
        /// </summary>
        /// <generated />
        public SRAssignee_DTO()
        {
        }
    }
}

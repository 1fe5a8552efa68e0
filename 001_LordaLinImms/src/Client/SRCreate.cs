/*
 * Extends SREdit, which itself extends SRUpdate, with an optional PM task reference.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCreate : SREdit
    {
        #region Members

        [JsonPropertyName("followUpForPmTask")]
        public PMTask_DTO FollowUpForPmTask { get; set; }
        #endregion
    }
}

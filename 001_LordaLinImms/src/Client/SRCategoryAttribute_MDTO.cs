/*
 * Extends SRCategoryAttribute_DTO with its state behaviors, keeping them as an indexed list so
 * their order from the JSON is preserved.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryAttribute_MDTO : SRCategoryAttribute_DTO
    {
        #region Members

        [JsonPropertyName("stateBehaviors")]
        public IList<SRCategoryAttributeStateBehavior_DTO> StateBehaviors { get; set; }
        #endregion
    }
}

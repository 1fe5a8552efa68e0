/*
 * Records how one SR field behaves within one SRCategory_DTO. Both the behavior and the field are
 * nullable enums, so either can arrive unset.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryFieldBehavior_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("behavior")]
        public FieldBehavior? Behavior { get; set; }

        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }

        /// <summary>
        /// Null when the JSON omits field or sends null, so check it before mapping the behavior.
        /// </summary>
        [JsonPropertyName("field")]
        public SRField? Field { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "d223488fcb2b71d1335b48368780025a";
        #endregion
    }
}

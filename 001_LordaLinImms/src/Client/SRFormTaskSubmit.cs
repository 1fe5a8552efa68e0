/*
 * Abstract base for submitting form data on an SRFormTask_DTO; WFD is limited to WorkFormData_DTO
 * subtypes.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public abstract partial class SRFormTaskSubmit<WFD> : EntityEditAction<SRFormTask_DTO> where WFD : WorkFormData_DTO
    {
        #region Members

        [JsonPropertyName("formData")]
        public virtual WFD FormData { get; set; }
        #endregion
    }
}

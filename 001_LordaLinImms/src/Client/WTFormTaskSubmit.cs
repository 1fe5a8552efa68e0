/*
 * A generic edit action on WTFormTask_DTO that also carries form data of a chosen WorkFormData_DTO
 * subtype.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public abstract class WTFormTaskSubmit<WFD> : EntityEditAction<WTFormTask_DTO>
        where WFD : WorkFormData_DTO
    {
        [JsonPropertyName("formData")]
        public virtual WFD FormData { get; set; }
    }
}

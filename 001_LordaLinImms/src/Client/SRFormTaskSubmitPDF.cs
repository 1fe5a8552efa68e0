using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskSubmitPDF : SRFormTaskSubmit<WorkFormPDFData_DTO>
    {
        #region Members
        #endregion
    }
}

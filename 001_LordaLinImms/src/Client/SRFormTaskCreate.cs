using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskCreate : FormTaskCreate<SRFormTask_DTO>
    {
        #region Members
        #endregion
    }
}

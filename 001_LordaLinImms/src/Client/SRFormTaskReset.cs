using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskReset : TaskReset<SRFormTask_DTO>
    {
        #region Members
        #endregion
    }
}

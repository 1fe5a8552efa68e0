using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskSubmitNative : SRFormTaskSubmit<WorkFormNativeData_MDTO>
    {
        #region Members
        #endregion
    }
}

using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRMiscellaneousUsageEdit : MiscellaneousUsageEdit
    {
        #region Members
        #endregion
    }
}

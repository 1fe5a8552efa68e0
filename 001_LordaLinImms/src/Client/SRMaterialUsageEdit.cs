using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRMaterialUsageEdit : MaterialUsageEdit
    {
        #region Members
        #endregion
    }
}

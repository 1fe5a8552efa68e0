using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SREdit : SRUpdate
    {
        #region Members
        #endregion
    }
}

/*
 * Lists form data copy choices; each carries a Description attribute with its label text.
 */
using System.ComponentModel;

namespace LordaLin.Imms.ViewModels
{
    public enum FormDataCopyOptions
    {
        [Description("Cancel")]
        Cancel,

        [Description("Copy from previous activity")]
        Copy,

        [Description("Don't show this message again")]
        DoNotShow
    }
}

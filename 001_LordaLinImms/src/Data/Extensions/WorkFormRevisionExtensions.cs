/*
 * Maps a form revision's runtime subtype to its WorkFormType, with None for any other subtype.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class WorkFormRevisionExtensions
{
    public static WorkFormType FormType(this WorkFormRevision revision)
    {
        // A null revision matches no type pattern and falls to None.
        return revision switch
        {
            WorkFormNativeRevision => WorkFormType.Native,
            WorkFormPDFRevision => WorkFormType.Pdf,
            WorkFormPowerDBRevision => WorkFormType.PowerDb,
            _ => WorkFormType.None
        };
    }
}

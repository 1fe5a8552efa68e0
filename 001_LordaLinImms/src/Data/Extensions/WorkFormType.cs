/*
 * Lists the kinds of work form, with None as the zero default.
 */
namespace LordaLin.Imms.Data.Extensions;

public enum WorkFormType
{
    None,
    Pdf,
    Native,
    PowerDb,
}

/*
 * Declares a nullable, settable table of rows constrained to BaseExportItem.
 */
namespace LordaLin.Imms.Utilities.PdfGenerator;

public interface IHasTable<TRow>
    where TRow : BaseExportItem
{
    ICollection<TRow>? Table { get; set; }
}

/*
 * CSV export settings for case lists; adds nothing beyond the custom-fields flag.
 */
namespace LordaLin.Imms.Models
{
    public sealed class CsvExportCaseListConfiguration : CsvExportConfiguration
    {
    }
}

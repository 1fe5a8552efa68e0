/*
 * Exposes a settable flag that records whether a data load timed out.
 */
namespace LordaLin.Imms.ViewModels
{
    public interface IDataLoadTimeoutViewModel
    {
        bool DataLoadTimedOut { get; set; }
    }
}

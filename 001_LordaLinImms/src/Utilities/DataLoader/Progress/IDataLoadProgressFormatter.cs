/*
 * Declares how a data-load step, its sequence and tokens turn an incoming ProgressUpdate into a
 * returned one.
 */
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities.DataLoader.Progress
{
    public interface IDataLoadProgressFormatter
    {
        ProgressUpdate Format(
            DataLoadProgressStep progressStep,
            ProgressUpdate update,
            DataLoadProgressSequence sequence,
            DataLoadProgressTokens tokens);
    }
}

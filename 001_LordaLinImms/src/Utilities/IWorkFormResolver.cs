using LordaLin.Imms.Client;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Runs work form resolution as a cancellable task.
    /// </summary>
    public interface IWorkFormResolver
    {
        /// <summary>
        /// Resolves Part B compatibility values for applicable work forms.
        /// </summary>
        Task Resolve(CancellationToken ct = default);
    }
}

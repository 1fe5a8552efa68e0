using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    // In an attempt to keep bulk action forms consistent, use this class to bundle like methods.
    public interface IBulkActionFormManager
    {
        Task DisplayForms(BaseBulkActionModel model, CancellationToken ct = default);
        /// <summary>
        /// Returns the task status, or null.
        /// </summary>
        Task<Client.TaskStatus?> DisplayFormForPmTask(DataContext dc, long id, FormDisplayType formDisplayType = FormDisplayType.Editable, CancellationToken ct = default);
    }
}

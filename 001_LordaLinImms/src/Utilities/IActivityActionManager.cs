using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// Handles the UI interactions to edit or create an activity.
    /// </summary>
    public interface IActivityActionManager
    {
        /// <summary>
        /// Both calls return whether the action went through.
        /// </summary>
        Task<bool> CreateActivity(ActivityUpdateModel model, CancellationToken ct = default);
        Task<bool> UpdateActivity(ActivityUpdateModel model, CancellationToken ct = default);
    }
}

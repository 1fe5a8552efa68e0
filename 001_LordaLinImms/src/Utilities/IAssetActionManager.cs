/*
 * Runs asset actions from their models; editing and creating an update each return a long, while
 * confirmation returns nothing.
 */
using LordaLin.Imms.Models;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IAssetActionManager
    {
        Task<long> EditAsset(AssetEditModel model, CancellationToken ct = default);

        Task UpdateAssetConfirmation(AssetConfirmModel model, CancellationToken ct = default);

        Task<long> CreateAssetUpdate(AssetUpdateModel model, CancellationToken ct = default);
    }
}

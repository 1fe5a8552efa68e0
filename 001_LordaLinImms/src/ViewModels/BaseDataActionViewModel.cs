using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.ViewModels;

public abstract class BaseDataActionViewModel<TParameter> : FormViewModel<TParameter> where TParameter : IHasViewModelBackStack
{
    protected readonly IDataActionExecutor DataActionExecutor;

    protected BaseDataActionViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator, IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter) : base(navigator, analyticsManager, messagePresenter)
    {
        DataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    }

    /// <summary>
    /// Returns the data entity using its ID.
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="id"></param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns></returns>
    protected Task<TEntity> GetDataEntityAsync<TEntity>(long id, CancellationToken ct) where TEntity : DataEntity
    {
        // Returns null when no entity has this id; the query runs in its own data context from the
        // executor.
        return DataActionExecutor.Run(async (dc, ct2) => await dc.Set<TEntity>().FirstOrDefaultAsync(it => it.Id == id, ct2), ct);
    }

    /// <summary>
    /// Returns the data entities that have a name, ordered by name.
    /// </summary>
    /// <typeparam name="TEntity"></typeparam>
    /// <param name="dc">The Data Context used for the query.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns></returns>
    protected static async Task<List<TEntity>> GetDataEntitiesAsync<TEntity>(DbContext dc, CancellationToken ct) where TEntity : DataEntity, INamed
    {
        // Entities with a null, empty or whitespace name are left out; results are untracked, so
        // changes to them are not saved by dc.
        return await dc.Set<TEntity>()
            .Where(it => !string.IsNullOrWhiteSpace(it.Name))
            .OrderBy(it => it.Name)
            .AsNoTracking()
            .ToListAsync(ct);
    }
}

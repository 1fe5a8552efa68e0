/*
 * Supplies the pick lists for activity actions. Activity categories come filtered by whether
 * contract data is shown and whether only billable ones are wanted, and a count query uses the
 * same two filters. Labor categories and rates are chosen from the activity model. Each call
 * requires a cancellation token.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities
{
    public interface IActivityActionDataProvider
    {
        Task<int> GetActivityCategoriesCountAsync(bool showActivityContract, bool billableOnly, CancellationToken ct);
        Task<List<ActivityCategory>> GetActivityCategoriesAsync(bool showActivityContract, bool billableOnly, CancellationToken ct);
        Task<List<LaborCategory>> GetLaborCategoriesAsync(BaseActivityActionModel model, CancellationToken ct);
        Task<List<LaborRate>> GetLaborRatesAsync(BaseActivityActionModel model, CancellationToken ct);
    }
}

/*
 * Lets an entity expose its custom-field data to shared code: its details, current state, the
 * attribute and state-behavior definitions of its type, and its stored values. Each member reads
 * asynchronously through the given DataContext. GetNotPermittedAttributesWithValuesAsync returns
 * attribute ids as plain longs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models
{
    public interface ICustomFieldsEntity
    {
        Task<EntityDetailsModel> GetEntityDetailsAsync(DataContext dc, CancellationToken ct = default);
        Task<EntityState> GetCurrentStateAsync(DataContext dc, CancellationToken ct = default);
        Task<ICollection<EavAssociation>> GetTypeAttributesAsync(DataContext dc, CancellationToken ct = default);
        Task<ICollection<EavStateBehavior>> GetTypeStateBehaviorsAsync(DataContext dc, CancellationToken ct = default);
        Task<ICollection<IEavValue>> GetCustomFieldValuesAsync(DataContext dc, CancellationToken ct = default);
        Task<ICollection<long>> GetNotPermittedAttributesWithValuesAsync(DataContext dc, CancellationToken ct = default);
    }
}

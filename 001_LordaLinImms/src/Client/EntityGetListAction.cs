/*
 * Base request for listing entities of type T, carrying optional sets of ids, uuids, contract ids
 * and associated reference object names, plus an updatedAfter timestamp exposed through
 * IHasUpdatedAfter.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public abstract class EntityGetListAction<T> : MobileAction<T>, IHasUpdatedAfter
    where T : IModelId
{
    [JsonPropertyName("associatedReferenceObjects")]
    public virtual ISet<string>? AssociatedReferenceObjects { get; set; }

    [JsonPropertyName("contractIds")]
    public virtual ISet<long>? ContractIds { get; set; }

    /// <summary>
    /// Declared as ISet, so each id is held once and repeated ids in the input collapse to one.
    /// </summary>
    [JsonPropertyName("ids")]
    public virtual ISet<long>? Ids { get; set; }

    [JsonPropertyName("updatedAfter")]
    public virtual DateTime? UpdatedAfter { get; set; }

    [JsonPropertyName("uuids")]
    public virtual ISet<string>? Uuids { get; set; }
}

/*
 * Exposes a mutable source list of resource usage rows as a read-only observable view.
 */
using DynamicData;
using ReactiveUI;

namespace LordaLin.Imms.Models;

public sealed class ResourceUsageListModel : ReactiveObject
{
    public readonly SourceList<ResourceUsageModel> ModelsSource = new();
    
    public IObservableList<ResourceUsageModel> Models => ModelsSource.AsObservableList();
}

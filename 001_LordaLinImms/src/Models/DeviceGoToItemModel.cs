/*
 * Items for a go-to picker. Thumbnail raises change notifications and the rest are plain
 * properties. The drawing variant adds sync ids and a drawing set id.
 */
using DynamicData.Binding;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public partial class DeviceGoToItemModel : ReactiveUI.ReactiveObject
{
    [Reactive]
    private byte[] thumbnail = null!;

    public long Id { get; set; }
    public string? Name { get; set; }
    public bool IsSelected { get; set; }
}

public class DeviceGoToDrawingItemModel : DeviceGoToItemModel
{
    public long? SyncId { get; set; }
    public IList<long>? DrawingInSetSyncIds { get; set; }
    public long DrawingSetId { get; set; }
}

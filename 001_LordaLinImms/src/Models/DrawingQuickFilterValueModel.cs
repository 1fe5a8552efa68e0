/*
 * A selectable quick-filter value whose Name shows the value and its device count, such as "Open
 * (3)" for three ids.
 */
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public partial class DrawingQuickFilterValueModel : ReactiveUI.ReactiveObject
{
    public object? CustomFieldValue { get; set; }

    public List<long> DeviceIds { get; set; } = null!;

    public string Name => $"{CustomFieldValue} ({DeviceIds.Count})";

    [Reactive]
    private bool isSelected;
}

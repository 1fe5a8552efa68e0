/*
 * Describes a device as it appears on a drawing and in exports. It carries identifiers, selection
 * and visibility flags, the open-case count, lock state and hierarchy depth.
 */
using LordaLin.Imms.Utilities.PdfGenerator;

namespace LordaLin.Imms.Models;

public sealed class DrawingDeviceModel : BaseExportItem
{
    public long Id { get; set; }
    public long? SyncId { get; set; }
    public string Name { get; set; } = null!;
    public string? ResolveName { get; set; }
    public bool IsSelected { get; set; }
    public bool ShownOnDrawing { get; set; }
    public int OpenCaseCount { get; set; }
    public bool IsLocked { get; set; }
    public bool HasLockedComponents { get; set; }
    public bool HasLockedComponentsOffDrawing { get; set; }
    public int HierarchyDepth { get; set; }
    /// <summary>
    /// Both id sets start empty rather than null, so callers can add to them without checking
    /// first.
    /// </summary>
    public ISet<long> ChildDeviceIds { get; set; } = new HashSet<long>();
    public ISet<long> LockedChildDeviceIds { get; set; } = new HashSet<long>();
}

/*
 * Holds one work form image's identifiers, digest, size, file name and image type, plus the kind
 * of entity the image is attached to.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class WorkFormImageDisplayModel
{
    public WorkFormImageAssociatedEntity EntityType { get; set; }
    public long TaskId { get; set; }
    public long WorkFormImageId { get; set; }
    public byte[]? Digest { get; set; }
    public long Size { get; set; }
    public string? FileName { get; set; }
    public WorkFormImageType WorkFormImageType { get; set; }
}

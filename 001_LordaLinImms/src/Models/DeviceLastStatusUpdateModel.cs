/*
 * Carries one status update's id, status name and optional raw color.
 */
namespace LordaLin.Imms.Models;

public sealed class DeviceLastStatusUpdateModel
{
    public long Id { get; init; }
    public string? StatusName { get; init; }
    public int? StatusColor { get; init; }
}

/*
 * Row for one connected device: id, name, azimuth, optional state and description, with the raw
 * status color passed through ToArgbColor as ArgbColor.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class DeviceConnectionListModel
{
    public long Id { get; set; }
    public string? Name { get; set; }
    public double Azimuth { get; set; }
    public DeviceState? State { get; set; }
    public int StatusColor { get; set; }
    public int ArgbColor => StatusColor.ToArgbColor();
    public string? Description { get; set; }
}

/*
 * Finds a template's current work form revision for one device type link.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions;

public static class DeviceTaskTemplateExtensions
{
    /// <summary>
    /// Takes the first link whose DeviceType equals the given one. It returns null when no link
    /// matches or the match has no Form.
    /// </summary>
    public static WorkFormRevision? GetWorkFormRevision(
        this DeviceTaskTemplate deviceTaskTemplate,
        DeviceTaskTemplateDeviceType deviceTypeTaskTemplate) =>
        deviceTaskTemplate
            .DeviceTypes
            .FirstOrDefault(it => deviceTypeTaskTemplate.DeviceType == it.DeviceType)?
            .Form?
            .Current;
}

/*
 * Data holder pairing a device custom field's numeric id with its attribute name.
 */
namespace LordaLin.Imms.Models;

public class DeviceCustomFieldModel
{
    public long Id { get; init; }
    public string AttributeName { get; init; } = null!;
}

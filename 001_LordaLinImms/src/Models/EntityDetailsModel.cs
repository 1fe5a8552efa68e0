/*
 * Immutable holder of an entity's id, which may be null, its name, its custom field entity type
 * and sync id, and an optional time zone id.
 */
namespace LordaLin.Imms.Models;

public sealed class EntityDetailsModel(
    long? id,
    string name,
    CustomFieldEntityType customFieldEntityType = CustomFieldEntityType.NoCustomFields,
    long? customFieldEntitySyncId = null,
    string? timeZoneId = null)
{
    public long? Id { get; } = id;
    public string Name { get; } = name;
    public CustomFieldEntityType CustomFieldEntityType { get; } = customFieldEntityType;
    public long? CustomFieldEntitySyncId { get; } = customFieldEntitySyncId;
    public string? TimeZoneId { get; } = timeZoneId;
}

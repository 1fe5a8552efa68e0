/*
 * Holds untyped nullable ids and parent id, plus entity and container id arrays.
 */
namespace LordaLin.Imms.Client;

public interface IEntityIdentity
{
    object? Id { get; set; }
    object? ParentId { get; set; }
    
    object?[]? EntitiesId { get; set; }

    object?[]? ContainersId { get; set; }
}

/*
 * Abstract, empty edit action whose type argument must derive from ResourceUsage_DTO.
 */
namespace LordaLin.Imms.Client;

public abstract class ResourceBaseEdit<T> : EntityEditAction<T> where T : ResourceUsage_DTO
{
}

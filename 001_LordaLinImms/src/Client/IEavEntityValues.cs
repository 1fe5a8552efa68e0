/*
 * Maps long keys to lists of EavValue_DTO, plus an owner's display name.
 */
namespace LordaLin.Imms.Client;

public interface IEavEntityValues
{
    public IDictionary<long, IList<EavValue_DTO>>? AttrValues { get; set; }
    public string? OwnerEntityDisplayName { get; set; }
}

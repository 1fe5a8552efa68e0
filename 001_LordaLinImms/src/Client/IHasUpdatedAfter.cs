/*
 * Exposes an optional UpdatedAfter timestamp as a nullable DateTime.
 */
namespace LordaLin.Imms.Client;

    public interface IHasUpdatedAfter
    {
        DateTime? UpdatedAfter { get; set; }
    }

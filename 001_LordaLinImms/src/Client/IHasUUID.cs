/*
 * Exposes an optional UUID kept as a string, not a Guid.
 */
namespace LordaLin.Imms.Client;

    public interface IHasUUID
    {
        string? Uuid { get; set; }
    }

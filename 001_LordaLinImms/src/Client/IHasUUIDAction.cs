/*
 * Exposes an optional action identifier string, settable by implementers.
 */
namespace LordaLin.Imms.Client;

public interface IHasUUIDAction
{
    string? ActionId { get; set; }
}

/*
 * Exposes an optional, settable DateTime for the last modification.
 */
namespace LordaLin.Imms.Client;

public interface IHasLastModified
{
    DateTime? LastModified { get; set; }
}

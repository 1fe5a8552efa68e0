/*
 * Exposes an optional, settable name string on implementing objects.
 */
namespace LordaLin.Imms.Client;

public interface INamed
{
    string? Name { get; set; }
}

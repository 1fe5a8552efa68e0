/*
 * Exposes an optional, settable text description on implementing objects.
 */
namespace LordaLin.Imms.Client;

public interface IDescribed
{
    string? Description { get; set; }
}

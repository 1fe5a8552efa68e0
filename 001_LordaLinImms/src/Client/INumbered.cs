/*
 * Exposes an optional number held as a string rather than numerically.
 */
namespace LordaLin.Imms.Client;

public interface INumbered
{
    string? Number { get; set; }
}

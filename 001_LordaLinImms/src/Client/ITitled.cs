/*
 * Exposes an optional, settable title string on implementing objects.
 */
namespace LordaLin.Imms.Client;

public interface ITitled
{
    string? Title { get; set; }
}

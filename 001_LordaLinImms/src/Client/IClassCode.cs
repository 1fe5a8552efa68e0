/*
 * Exposes a nullable, settable class code string on implementing objects.
 */
namespace LordaLin.Imms.Client;

public interface IClassCode
{
    string? ClassCode { get; set; }
}

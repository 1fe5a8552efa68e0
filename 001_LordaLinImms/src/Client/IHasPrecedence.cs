/*
 * Exposes a nullable integer precedence, settable by implementing objects.
 */
namespace LordaLin.Imms.Client;

public interface IHasPrecedence
{
    int? Precedence { get; set; }
}

/*
 * Exposes an optional color held as a nullable integer.
 */
namespace LordaLin.Imms.Client;

public interface IColored
{
    int? Color { get; set; }
}

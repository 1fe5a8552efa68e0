/*
 * Lets code set or check whether an object is disabled.
 */
namespace LordaLin.Imms.Client;

public interface ICanBeDisabled
{
    bool Disabled { get; set; }
}

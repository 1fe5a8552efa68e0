/*
 * Exposes a nullable integer order value on implementing objects.
 */
namespace LordaLin.Imms.Client;

public interface IHasOrder
{
    int? Order { get; set; }
}

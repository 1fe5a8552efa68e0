/*
 * Declares an async pull that updates the user's location.
 */
namespace LordaLin.Imms.Utilities
{
    public interface IUserLocationManager
    {
        Task UpdateUserLocationPull(CancellationToken ct = default);
    }
}

/*
 * Delegate that shows the home screen, optionally waiting for availability first.
 */
namespace LordaLin.Imms.ViewModels
{
    internal delegate Task DisplayHomeScreenHandler(bool waitForAvailability, CancellationToken ct);
}

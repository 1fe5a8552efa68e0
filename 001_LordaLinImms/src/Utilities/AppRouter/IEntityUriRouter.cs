/*
 * Declares a router that says whether it accepts a Uri and then routes it asynchronously.
 */
namespace LordaLin.Imms.Utilities.AppRouter
{
    public interface IEntityUriRouter
    {
        bool CanHandleUri(Uri uri);
        Task Route(Uri uri, CancellationToken ct = default);
    }
}

// Stand-in for CefSharp's IResourceHandler: the answer to a custom-scheme request.
namespace CefSharp;

public interface IResourceHandler : IDisposable
{
}

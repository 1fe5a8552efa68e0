// Stand-in for CefSharp's IBrowserProcessHandler.
namespace CefSharp;

public interface IBrowserProcessHandler : IDisposable
{
}

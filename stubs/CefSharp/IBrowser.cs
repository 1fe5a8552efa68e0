// Stand-in for CefSharp's IBrowser: a browser instance (no engine here, so nothing implements it).
namespace CefSharp;

public interface IBrowser : IDisposable
{
    bool IsDisposed { get; }
}

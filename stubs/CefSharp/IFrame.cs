// Stand-in for CefSharp's IFrame: a frame of a browser.
namespace CefSharp;

public interface IFrame : IDisposable
{
    string Url { get; }
}

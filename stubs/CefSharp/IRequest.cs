// Stand-in for CefSharp's IRequest: the request a scheme handler answers.
namespace CefSharp;

public interface IRequest
{
    string Url { get; }
}

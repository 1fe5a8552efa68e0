// Stand-in for CefSharp's ISchemeHandlerFactory: answers the requests of a registered custom scheme.
namespace CefSharp;

public interface ISchemeHandlerFactory
{
    IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request);
}

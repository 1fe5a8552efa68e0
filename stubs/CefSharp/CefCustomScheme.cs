// Stand-in for CefSharp's CefCustomScheme: a scheme name and the factory that serves it.
namespace CefSharp;

public class CefCustomScheme
{
    public string SchemeName { get; set; } = "";

    public string? DomainName { get; set; }

    public ISchemeHandlerFactory? SchemeHandlerFactory { get; set; }
}

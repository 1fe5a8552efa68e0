// A stand-in for the APS SDK's SDKManager: holds the HTTP client and the API base address, which the APS_BASE_ADDRESS setting (environment) can point elsewhere.
namespace Autodesk.SDKManager;

public class SDKManager
{
    public const string BaseAddressSetting = "APS_BASE_ADDRESS";

    internal SDKManager(HttpClient httpClient)
    {
        HttpClient = httpClient;
    }

    public HttpClient HttpClient { get; }

    public Uri BaseAddress { get; } = new(Environment.GetEnvironmentVariable(BaseAddressSetting) is { Length: > 0 } address
        ? address
        : "https://developer.api.autodesk.com");
}

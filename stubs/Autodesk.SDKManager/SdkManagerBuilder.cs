// A stand-in for the APS SDK's SdkManagerBuilder: builds an SDKManager with a shared HTTP client.
namespace Autodesk.SDKManager;

public class SdkManagerBuilder
{
    private static readonly HttpClient SharedClient = new();

    public static SdkManagerBuilder Create() => new();

    public SDKManager Build() => new(SharedClient);
}

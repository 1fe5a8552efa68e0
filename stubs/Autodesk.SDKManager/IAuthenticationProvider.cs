// A stand-in for the APS SDK's IAuthenticationProvider: gives the access token for a call.
namespace Autodesk.SDKManager;

public interface IAuthenticationProvider
{
    Task<string> GetAccessToken(IEnumerable<string>? scopes = null);
}

// A stand-in for the APS SDK's StaticAuthenticationProvider: always gives the one access token it was made with.
namespace Autodesk.SDKManager;

public class StaticAuthenticationProvider(string accessToken) : IAuthenticationProvider
{
    public Task<string> GetAccessToken(IEnumerable<string>? scopes = null) => Task.FromResult(accessToken);
}

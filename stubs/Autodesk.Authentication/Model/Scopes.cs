// A stand-in for the APS SDK's Scopes: the OAuth scopes an app asks for.
namespace Autodesk.Authentication.Model;

public enum Scopes
{
    DataRead,
    DataWrite,
    DataCreate,
    DataSearch,
    UserRead,
    UserWrite,
    ViewablesRead,
    AccountRead,
    AccountWrite,
    Openid
}

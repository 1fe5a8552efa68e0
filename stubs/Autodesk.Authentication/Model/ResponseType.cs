// A stand-in for the APS SDK's ResponseType: what the authorize endpoint hands back (an authorization code).
namespace Autodesk.Authentication.Model;

public enum ResponseType
{
    Code
}

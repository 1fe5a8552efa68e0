// A stand-in for the APS SDK's TypeDownloads: the JSON:API type of a download resource.
namespace Autodesk.DataManagement.Model;

public enum TypeDownloads
{
    Downloads
}

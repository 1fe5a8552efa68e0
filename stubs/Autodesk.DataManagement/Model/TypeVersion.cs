// A stand-in for the APS SDK's TypeVersion: the JSON:API type of a version resource.
namespace Autodesk.DataManagement.Model;

public enum TypeVersion
{
    Versions
}

// A stand-in for the APS SDK's VersionData: a version resource with its storage link.
namespace Autodesk.DataManagement.Model;

public class VersionData
{
    public string? Id { get; set; }
    public ResourceRelationships? Relationships { get; set; }
}

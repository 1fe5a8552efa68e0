// A stand-in for the APS SDK's DownloadData: a download resource with its format and storage link.
namespace Autodesk.DataManagement.Model;

public class DownloadData
{
    public string? Id { get; set; }
    public DownloadPayloadDataAttributes? Attributes { get; set; }
    public ResourceRelationships? Relationships { get; set; }
}

// A stand-in for the APS SDK's DownloadPayloadData: the download request resource.
namespace Autodesk.DataManagement.Model;

public class DownloadPayloadData
{
    public TypeDownloads Type { get; set; }
    public DownloadPayloadDataAttributes? Attributes { get; set; }
    public DownloadPayloadDataRelationships? Relationships { get; set; }
}

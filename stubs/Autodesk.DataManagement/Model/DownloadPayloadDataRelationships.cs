// A stand-in for the APS SDK's DownloadPayloadDataRelationships: the version a download is made from.
namespace Autodesk.DataManagement.Model;

public class DownloadPayloadDataRelationships
{
    public DownloadPayloadDataRelationshipsSource? Source { get; set; }
}

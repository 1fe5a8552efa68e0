// A stand-in for the APS SDK's DownloadPayloadDataRelationshipsSource: the source relationship.
namespace Autodesk.DataManagement.Model;

public class DownloadPayloadDataRelationshipsSource
{
    public DownloadPayloadDataRelationshipsSourceData? Data { get; set; }
}

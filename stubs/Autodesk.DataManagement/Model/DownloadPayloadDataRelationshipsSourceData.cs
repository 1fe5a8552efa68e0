// A stand-in for the APS SDK's DownloadPayloadDataRelationshipsSourceData: the source version's type and id.
namespace Autodesk.DataManagement.Model;

public class DownloadPayloadDataRelationshipsSourceData
{
    public TypeVersion Type { get; set; }
    public string? Id { get; set; }
}

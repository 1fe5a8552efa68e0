// A stand-in for the APS SDK's DownloadPayload: the body that asks for a version to be made downloadable in a format.
namespace Autodesk.DataManagement.Model;

public class DownloadPayload
{
    public DownloadPayloadData? Data { get; set; }
}

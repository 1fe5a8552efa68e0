// A stand-in for the APS SDK's DownloadPayloadDataAttributesFormat: the requested file type.
namespace Autodesk.DataManagement.Model;

public class DownloadPayloadDataAttributesFormat
{
    public string? FileType { get; set; }
}

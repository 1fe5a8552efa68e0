// A stand-in for the APS SDK's DownloadPayloadDataAttributes: the requested format.
namespace Autodesk.DataManagement.Model;

public class DownloadPayloadDataAttributes
{
    public DownloadPayloadDataAttributesFormat? Format { get; set; }
}

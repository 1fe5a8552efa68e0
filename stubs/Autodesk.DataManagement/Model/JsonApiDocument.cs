// A stand-in for the APS SDK's response documents (item tip, download, downloads, created download): the JSON:API "data" member.
namespace Autodesk.DataManagement.Model;

public class JsonApiDocument<T>
{
    public T? Data { get; set; }
}

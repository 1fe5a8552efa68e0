// A stand-in for the APS SDK's relationships of a version or download: the storage link.
namespace Autodesk.DataManagement.Model;

public class ResourceRelationships
{
    public StorageLink? Storage { get; set; }
}

// A stand-in for the APS SDK's storage relationship (relationships.storage.meta.link.href): where a file can be fetched.
namespace Autodesk.DataManagement.Model;

public class StorageLink
{
    public StorageLinkMeta? Meta { get; set; }
}

public class StorageLinkMeta
{
    public StorageLinkHref? Link { get; set; }
}

public class StorageLinkHref
{
    public string? Href { get; set; }
}

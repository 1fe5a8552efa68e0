/*
 * Names a category by integer ID. Two categories are equal when both are this exact type and share
 * an Id, and the hash is the Id itself.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class Category
{
    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public string? Name { get; set; }

    bool Equals(Category other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((Category)obj);
    }

    public override int GetHashCode()
    {
        return Id;
    }
}

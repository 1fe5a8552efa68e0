/*
 * Defines a property by ID, name and type text. Two definitions are equal when they share an exact
 * type and Id, and the Id is the hash.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class PropertyDefinition
{
    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public string? Name { get; set; }

    [XmlAttribute]
    public string? Type { get; set; }

    bool Equals(PropertyDefinition other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((PropertyDefinition)obj);
    }

    public override int GetHashCode()
    {
        return Id;
    }
}

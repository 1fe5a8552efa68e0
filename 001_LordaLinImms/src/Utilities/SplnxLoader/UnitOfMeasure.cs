/*
 * Defines a unit by ID, name and abbreviation. Equality needs the same exact type and Id, and the
 * hash is the Id.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class UnitOfMeasure
{
    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public string? Name { get; set; }

    [XmlAttribute]
    public string? Abbreviation { get; set; }

    bool Equals(UnitOfMeasure other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((UnitOfMeasure)obj);
    }

    public override int GetHashCode()
    {
        return Id;
    }
}

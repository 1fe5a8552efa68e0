/*
 * Describes a material by ID and name and links it to its family through FamilyDefinitionId.
 * BuildUp resolves the family from an ID lookup, and equality uses Id alone.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class MaterialDefinition
{
    FamilyDefinition? familyDefinition;

    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public string? Name { get; set; }

    [XmlAttribute]
    public int FamilyDefinitionId { get; set; }

    [XmlIgnore]
    public FamilyDefinition? FamilyDefinition
    {
        get => familyDefinition;
        set
        {
            familyDefinition = value;
            // A null value leaves FamilyDefinitionId as loaded, so an ID missing from the lookup,
            // say 40, keeps 40 while FamilyDefinition is null.
            if (familyDefinition != null) FamilyDefinitionId = familyDefinition.Id;
        }
    }

    public void BuildUp(IEnumerable<FamilyDefinition> fDef)
    {
        BuildUp(fDef.ById(def => def.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, FamilyDefinition> fDef)
    {
        FamilyDefinition = fDef.GetValueOrDefault(FamilyDefinitionId);
    }

    bool Equals(MaterialDefinition other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // An exact type match is required, so a derived type with the same Id is not equal.
        return obj.GetType() == GetType() && Equals((MaterialDefinition)obj);
    }

    public override int GetHashCode()
    {
        return Id;
    }
}

/*
 * Describes a material family by ID and links it to a category and a unit of measure. BuildUp
 * looks both up by their stored IDs and assigns them through the setters.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class FamilyDefinition
{
    Category? category;
    UnitOfMeasure? unit;

    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public string? Name { get; set; }

    [XmlAttribute]
    public int CategoryId { get; set; }

    [XmlAttribute]
    public int UnitOfMeasureId { get; set; }

    [XmlIgnore]
    public Category? Category
    {
        get => category;
        set
        {
            category = value;
            // A null value keeps the old ID. With CategoryId 7 and no category 7 in the lookup,
            // Category becomes null while CategoryId stays 7.
            CategoryId = category?.Id ?? CategoryId;
        }
    }

    [XmlIgnore]
    public UnitOfMeasure? Unit
    {
        get => unit;
        set
        {
            unit = value;
            UnitOfMeasureId = unit?.Id ?? UnitOfMeasureId;
        }
    }

    public void BuildUp(IEnumerable<Category> cDef, IEnumerable<UnitOfMeasure> uDef)
    {

        BuildUp(cDef.ById(def => def.Id),
                uDef.ById(def => def.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Category> cDef, Dictionary<int, UnitOfMeasure> uDef)
    {
        // Each lookup is independent, so a family can gain its unit even when its category is
        // missing.
        Category = cDef.GetValueOrDefault(CategoryId);
        Unit = uDef.GetValueOrDefault(UnitOfMeasureId);
    }

    bool Equals(FamilyDefinition other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((FamilyDefinition)obj);
    }

    public override int GetHashCode()
    {
        // The hash is the Id, which is consistent with Equals comparing only Id.
        return Id;
    }
}

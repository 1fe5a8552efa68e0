/*
 * Represents one assembly read from XML attributes and arrays, with a lazily normalized name for
 * matching and equality based on Id. BuildUp resolves its bill-of-materials rows against material
 * definitions and its properties against property definitions, passing the same lookups to each
 * row.
 */
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public partial class Assembly
{
    /// <summary>
    /// Cache for ResolveName, filled on the first read when Name is non-empty.
    /// </summary>
    string? resolveName;

    [XmlAttribute]
    public int Id { get; set; }

    [XmlAttribute]
    public string? UniqueId { get; set; }

    [XmlAttribute]
    public string? Name { get; set; }

    [XmlAttribute]
    public string? Type { get; set; }

    [XmlAttribute]
    public bool IsHidden { get; set; }

    [XmlAttribute]
    public double ZOrder { get; set; }

    [XmlArray]
    public BillOfMaterialsRecord[]? BillOfMaterials { get; set; }

    [XmlArray]
    public AssemblyProperty[]? Properties { get; set; }

    [XmlArray]
    public Connection[]? Connections { get; set; }
    
    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();
    public string? ResolveName
    {
        get
        {
            // Collapses each whitespace run to one space, then trims and lowercases, so "
            // Main\tHall " becomes "main hall". Once the value is cached, later changes to Name
            // are not reflected.
            if (string.IsNullOrEmpty(resolveName) && !string.IsNullOrEmpty(Name))
                resolveName = WhitespaceRegex().Replace(Name, " ").Trim().ToLowerInvariant();

            return resolveName;
        }
    }


    public void BuildUp(ICollection<MaterialDefinition> mDef, ICollection<PropertyDefinition> pDef)
    {
        BuildUp(mDef.ById(m => m.Id),
                pDef.ById(p => p.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, MaterialDefinition> mDef, Dictionary<int, PropertyDefinition> pDef)
    {
        // Either array may be absent in the XML, and a null array is skipped.
        if (BillOfMaterials != null)
            foreach (var r in BillOfMaterials)
                r.BuildUp(mDef);

        if (Properties == null) return;
        foreach (var assemblyProperty in Properties)
            assemblyProperty.BuildUp(pDef);
    }

    public override string ToString()
    {
        return $"{Id} - {Name}";
    }

    bool Equals(Assembly other)
    {
        return Id == other.Id;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((Assembly)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // The hash depends only on Id, so it agrees with Equals. Unchecked lets large IDs wrap
            // instead of throwing.
            return Id * 397;
        }
    }
}

/*
 * Holds a polygon outline tied to an assembly by AssemblyId. BuildUp replaces the assembly
 * reference from an ID lookup, and equality compares the ID plus the point sequence in order.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class AssemblyPolygon
{
    Assembly? assemblyDefinition;

    [XmlIgnore]
    public Assembly? Assembly
    {
        get => assemblyDefinition;
        set
        {
            assemblyDefinition = value;
            AssemblyId = assemblyDefinition!.Id;
        }
    }

    [XmlAttribute]
    public int AssemblyId { get; set; }

    [XmlArray]
    public Point[]? Points { get; set; }

    public void BuildUp(IEnumerable<Assembly> aDef)
    {
        BuildUp(aDef.ById(a => a.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Assembly> aDef)
    {
        // Writes the backing field, so AssemblyId stays as loaded, and an ID missing from the
        // lookup leaves Assembly null.
        assemblyDefinition = aDef.GetValueOrDefault(AssemblyId);
    }

    bool Equals(AssemblyPolygon other)
    {
        return 
            AssemblyId == other.AssemblyId &&
            // ReSharper disable once PossiblyMistakenUseOfParamsMethod
            Points!.SequenceEqual(other.Points!);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj.GetType() == GetType() && Equals((AssemblyPolygon)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Folds the points in order with h*31+hash, so the same points in another order
            // usually hash differently, which matches the ordered SequenceEqual.
            return (AssemblyId * 397) ^ (Points != null ? Points.Aggregate(0, (h, p) => h * 31 + p.GetHashCode()) : 0);
        }
    }
}

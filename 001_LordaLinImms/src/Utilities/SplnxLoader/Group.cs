/*
 * Names a group of assembly records with a color and a read-only flag. Equality and hash use only
 * Name, and BuildUp resolves each record's assembly from a shared lookup.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class Group
{
    [XmlAttribute]
    public string? Name { get; set; }

    [XmlElement]
    public System.Drawing.Color Color { get; set; }

    [XmlAttribute]
    public bool IsReadonly { get; set; }

    [XmlArray]
    public AssemblyRecord[] AssemblyRecords { get; set; }

    public bool Equals(Group? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other))
            return true;
        // The comparison is ordinal and case-sensitive, and two groups with null names are equal.
        return string.Equals(Name, other.Name);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Group);
    }

    /// <summary>
    /// A null name hashes to 0, matching Equals treating two null names as equal.
    /// </summary>
    public override int GetHashCode()
    {
        // ReSharper disable once ExceptionNotDocumentedOptional
        return Name == null ? 0 : Name.GetHashCode();
    }

    public void BuildUp(ICollection<Assembly> aDef)
    {
        BuildUp(aDef.ById(a => a.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Assembly> aDef)
    {
        foreach (var rec in AssemblyRecords)
            rec.BuildUp(aDef);
    }
}

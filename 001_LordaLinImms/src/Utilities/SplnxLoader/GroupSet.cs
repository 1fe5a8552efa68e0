/*
 * Named set of groups that passes one assembly lookup to every group, so each record in each group
 * resolves its assembly. Equality and hash use only Name.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class GroupSet
{
    [XmlElement]
    public string? Name { get; set; }

    [XmlArray]
    public Group[] Groups { get; set; }

    public void BuildUp(ICollection<Assembly> aDef)
    {
        BuildUp(aDef.ById(a => a.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Assembly> aDef)
    {
        foreach (var group in Groups)
            group.BuildUp(aDef);
    }

    public bool Equals(GroupSet? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other))
            return true;
        // Matches names ordinally and case-sensitively; the Groups arrays are not compared.
        return string.Equals(Name, other.Name);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as GroupSet);
    }

    /// <summary>
    /// Hashes only the name, with 0 for a null name, to agree with Equals.
    /// </summary>
    public override int GetHashCode()
    {
        // ReSharper disable once ExceptionNotDocumentedOptional
        return Name == null ? 0 : Name.GetHashCode();
    }
}

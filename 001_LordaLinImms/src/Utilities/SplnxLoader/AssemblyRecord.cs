/*
 * Records an assembly reference by ID together with an Index, and resolves the assembly object
 * from a lookup keyed by ID.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class AssemblyRecord
{
    Assembly? assembly;

    [XmlIgnore]
    public Assembly? Assembly
    {
        get => assembly;
        set
        {
            assembly = value;
            AssemblyId = assembly!.Id;
        }
    }

    [XmlAttribute]
    public int AssemblyId { get; set; }

    [XmlAttribute]
    public int Index { get; set; }

    public void BuildUp(IEnumerable<Assembly> aDef)
    {
        BuildUp(aDef.ById( a => a.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Assembly> aDef)
    {
        // Writing the backing field keeps AssemblyId unchanged, and an ID not in the lookup gives
        // null.
        assembly = aDef.GetValueOrDefault(AssemblyId);
    }
}

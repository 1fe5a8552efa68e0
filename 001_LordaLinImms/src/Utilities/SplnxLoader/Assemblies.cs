/*
 * Holds the deserialized assembly list and links each assembly's bill-of-materials rows and
 * properties to their definitions, building the ID lookups once and sharing them across every
 * assembly.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("Assemblies", Namespace = McdNameSpace)]
public class Assemblies :
    Definitions<Assemblies, Assembly>
{
    public void BuildUp(ICollection<MaterialDefinition> mDef, ICollection<PropertyDefinition> pDef)
    {
        // An empty list returns before the two lookups are built.
        if (Count == 0) return;

        BuildUp(mDef.ById(m => m.Id),
                pDef.ById(p => p.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, MaterialDefinition> mDef, Dictionary<int, PropertyDefinition> pDef)
    {
        foreach (var assembly in this)
            assembly.BuildUp(mDef, pDef);
    }
}

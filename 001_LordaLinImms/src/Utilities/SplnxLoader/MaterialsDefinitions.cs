/*
 * XML root list of materials. BuildUp builds one family lookup and links every material to its
 * family, returning early when the list is empty.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("MaterialsDefinitions", Namespace = McdNameSpace)]
public class MaterialsDefinitions :
    Definitions<MaterialsDefinitions, MaterialDefinition>
{
    public void BuildUp(FamilyDefinitions fDef)
    {
        if (Count == 0) return;

        BuildUp(fDef.ById(def => def.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, FamilyDefinition> fDef)
    {
        foreach (var def in this)
            def.BuildUp(fDef);
    }

    /// <summary>
    /// The parameterless constructor lets XmlSerializer create the list.
    /// </summary>
    public MaterialsDefinitions()
    {
    }

    public MaterialsDefinitions(IEnumerable<MaterialDefinition> items) : base(items)
    {
    }
}

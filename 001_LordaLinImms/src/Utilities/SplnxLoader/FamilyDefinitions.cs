/*
 * XML root list of families that links every family to its category and unit, building both ID
 * lookups once and sharing them across all items.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("FamilyDefinitions", Namespace = McdNameSpace)]
public class FamilyDefinitions :
    Definitions<FamilyDefinitions, FamilyDefinition>
{
    public void BuildUp(CategoryDefinitions cDef, UnitOfMeasureDefinitions uDef)
    {
        // With nothing to link, the category and unit lookups are not built.
        if (Count == 0) return;

        BuildUp(cDef.ById( def => def.Id),
                uDef.ById(def => def.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, Category> cDef, Dictionary<int, UnitOfMeasure> uDef)
    {
        foreach (var def in this)
            def.BuildUp(cDef, uDef);
    }

    public FamilyDefinitions()
    {
    }

    public FamilyDefinitions(IEnumerable<FamilyDefinition> items) : base(items)
    {
    }
}

/*
 * Holds one property value of an assembly, keyed by PropertyDefinitionId, and resolves the
 * matching definition from a lookup built by ID.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class AssemblyProperty
{
    PropertyDefinition? propertyDefinition;

    [XmlIgnore]
    public PropertyDefinition? PropertyDefinition
    {
        get => propertyDefinition;
        set
        {
            propertyDefinition = value;
            PropertyDefinitionId = propertyDefinition!.Id;
        }
    }

    [XmlAttribute]
    public int PropertyDefinitionId { get; set; }

    [XmlAttribute]
    public string? Value { get; set; }

    public void BuildUp(IEnumerable<PropertyDefinition> pDef)
    {
        BuildUp(pDef.ById( def => def.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, PropertyDefinition> pDef)
    {
        // Sets the backing field directly, so the stored ID is kept and an unknown ID simply
        // yields a null definition.
        propertyDefinition = pDef.GetValueOrDefault(PropertyDefinitionId);
    }
}

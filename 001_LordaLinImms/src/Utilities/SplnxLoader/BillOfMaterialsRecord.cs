/*
 * Describes one bill-of-materials row (material ID, size, quantity and footage) and links it to
 * its material definition through an ID lookup.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public class BillOfMaterialsRecord
{
    MaterialDefinition? materialDefinition;

    [XmlIgnore]
    public MaterialDefinition? MaterialDefinition
    {
        get => materialDefinition;
        set
        {
            materialDefinition = value;
            // A null value clears the reference but keeps MaterialId. BuildUp with an unknown ID,
            // say 12, leaves MaterialId at 12.
            if (materialDefinition != null) MaterialId = materialDefinition.Id;
        }
    }

    [XmlAttribute]
    public int MaterialId { get; set; }

    [XmlAttribute]
    public string? Size { get; set; }

    [XmlAttribute]
    public double Quantity { get; set; }

    [XmlAttribute]
    public double EffectiveFootage { get; set; }

    public void BuildUp(IEnumerable<MaterialDefinition> mDef)
    {
        BuildUp(mDef.ById(m => m.Id));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    internal void BuildUp(Dictionary<int, MaterialDefinition> mDef)
    {
        MaterialDefinition = mDef.GetValueOrDefault(MaterialId);
    }
}

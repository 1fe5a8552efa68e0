/*
 * XML root list of units of measure, created empty by the serializer or from an existing sequence
 * of units.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("UnitOfMeasureDefinitions", Namespace = McdNameSpace)]
public class UnitOfMeasureDefinitions :
    Definitions<UnitOfMeasureDefinitions, UnitOfMeasure>
{
    public UnitOfMeasureDefinitions()
    {
    }

    public UnitOfMeasureDefinitions(IEnumerable<UnitOfMeasure> items) : base(items)
    {
    }
}

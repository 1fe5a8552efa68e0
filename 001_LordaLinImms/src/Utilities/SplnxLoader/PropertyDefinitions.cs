/*
 * XML root list of property definitions, with an extra public integer field, LastId.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("PropertyDefinitions", Namespace = McdNameSpace)]
public class PropertyDefinitions :
    Definitions<PropertyDefinitions, PropertyDefinition>
{
    public int LastId;
}

/*
 * Shared base for the XML root lists: a List of items that is saved and loaded with an
 * XmlSerializer for the concrete list type. That type's XmlRoot names the element and uses
 * McdNameSpace.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

public abstract class Definitions<TColl, TValue> :
    List<TValue> where TColl : new()
{
    protected const string McdNameSpace = "https://www.lordalin.com/RMEPx";

    public void Save(Stream stream)
    {
        var serializer = new XmlSerializer(typeof(TColl));
        serializer.Serialize(stream, this);
    }

    public static TColl? Load(Stream stream)
    {
        var serializer = new XmlSerializer(typeof(TColl));
        return (TColl?)serializer.Deserialize(stream);
    }

    protected Definitions()
    {
    }

    protected Definitions(IEnumerable<TValue> items) : base(items)
    {
    }
}

/*
 * XML root list of categories, which can be created empty for the serializer or filled from
 * existing items.
 */
using System.Xml.Serialization;

namespace LordaLin.Imms.Utilities.SplnxLoader;

[XmlRoot("CategoryDefinitions", Namespace = McdNameSpace)]
public class CategoryDefinitions :
    Definitions<CategoryDefinitions, Category>
{
    public CategoryDefinitions()
    {
    }

    public CategoryDefinitions(IEnumerable<Category> items) : base(items)
    {
    }
}

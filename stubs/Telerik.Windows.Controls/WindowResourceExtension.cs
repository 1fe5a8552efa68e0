// Stand-in for Telerik's {telerik:WindowResource Key}: the resource of that key, looked up from the element (as a DynamicResource).
using System.Windows;
using System.Windows.Markup;

namespace Telerik.Windows.Controls;

[MarkupExtensionReturnType(typeof(object))]
public class WindowResourceExtension : MarkupExtension
{
    public WindowResourceExtension()
    {
    }

    public WindowResourceExtension(object resourceKey)
    {
        ResourceKey = resourceKey;
    }

    [ConstructorArgument("resourceKey")]
    public object? ResourceKey { get; set; }

    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        if (ResourceKey == null)
            return null;
        return new DynamicResourceExtension(ResourceKey).ProvideValue(serviceProvider);
    }
}

// Stand-in for Microsoft.Xaml.Behaviors.Wpf: the XAML namespace its elements are found under.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

/*
 * Code-behind for the quick filter view registered under the DrawingViewerView.QuickFilterContent
 * id; it only loads its XAML, with DrawingQuickFilterViewModel as the view model type.
 */
using DynamicData;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = "DrawingViewerView.QuickFilterContent")]
public partial class DrawingQuickFilterWindow : UserControlView<DrawingQuickFilterViewModel>
{
	public DrawingQuickFilterWindow()
	{
		this.InitializeComponent();
	}
}

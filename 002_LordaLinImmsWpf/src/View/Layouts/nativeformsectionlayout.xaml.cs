/*
 * Group box for one CustomFieldGroup. The constructor fills the header and an optional
 * description, and AddChildControl appends field layouts in call order. OnActivated keeps the
 * section's visibility in step with the group's IsVisible.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using LordaLin.Imms.Models;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public partial class NativeFormSectionLayout
{
    private readonly CustomFieldGroup group;

    public NativeFormSectionLayout(CustomFieldGroup group)
    {
        this.group = group ?? throw new ArgumentNullException(nameof(group));
        InitializeComponent();

        GroupBox.Header = group.Name;
        DescriptionTextBlock.Text = group.Description;
        DescriptionTextBlock.Visibility =
            !string.IsNullOrEmpty(group.Description) ?
            Visibility.Visible :
            Visibility.Collapsed;
    }

    public void OnActivated(CompositeDisposable disposables)
    {
        // Maps IsVisible to Visibility on the main thread; the subscription ends when the caller
        // disposes the given CompositeDisposable.
        group
            .WhenAnyValue(g => g.IsVisible)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Select(it => it ? Visibility.Visible : Visibility.Collapsed)
            .BindTo(this, v => v.Visibility)
            .DisposeWith(disposables);
    }

    public void AddChildControl(CustomFieldLayout child)
    {
        ContentContainer.Children.Add(child);
    }
}

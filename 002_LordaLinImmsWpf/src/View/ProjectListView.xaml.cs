/*
 * Shows the project list. When a view model is attached, its ListItems are mirrored into a local
 * observable collection that feeds ProjectList. A click on an item sends that item's model to
 * ProjectClickCommand.
 */
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.Utilities;

using static LordaLin.Imms.Utilities.ReactiveCommandExtensions;

namespace LordaLin.Imms.Wpf.View;

[ContentPresentation(ContentId = nameof(ProjectHierarchyView) + "." + nameof(ProjectHierarchyView.ProjectHierarchyContent))]
public partial class ProjectListView : UserControlView<ProjectListViewModel>
{
    public ProjectListView()
    {
        InitializeComponent();

        // Registers synchronizationLock with WPF for this collection, so bound controls take that
        // lock when they read it.
        BindingOperations.EnableCollectionSynchronization(projects, synchronizationLock);
    }
    
    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        ViewModel?.ListItems.BindOnMainThread(projects, disposables);
        ProjectList.ItemsSource = projects;
    }

    private void OnProjectClick(object sender, RoutedEventArgs e)
    {
        // The clicked element's Tag carries the item; a Tag that is not a
        // SynchronizedProjectsListModel reaches the command as null.
        ViewModel?.ProjectClickCommand.InvokeCommand(((FrameworkElement)sender).Tag as SynchronizedProjectsListModel);
    }

    private readonly object synchronizationLock = new();

    private readonly DynamicData.Binding.IObservableCollection<SynchronizedProjectsListModel> projects =
        new DynamicData.Binding.ObservableCollectionExtended<SynchronizedProjectsListModel>();
}

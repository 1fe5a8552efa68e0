/*
 * Shows a device's comments list and its attachment files. Comments are mirrored from the model's
 * Comments change stream into the local comments collection, which is the list's item source, and
 * every change to that collection sets the header title again. The attachments section is rebuilt
 * whenever the model or its Attachments change. Selecting a comment or tapping an attachment is
 * passed on to view model commands.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Wpf.View.Layouts;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View;

public partial class DeviceDetailsCommentsView : UserControlView<DeviceDetailsCommentsViewModel>
{
    /// <summary>
    /// Set once as the list's ItemsSource and refilled for each model, so the list control keeps
    /// the same source.
    /// </summary>
    private readonly IObservableCollection<DeviceCommentsListModel.CommentModel> comments = new ObservableCollectionExtended<DeviceCommentsListModel.CommentModel>();
    
    public DeviceDetailsCommentsView()
    {
        InitializeComponent();
    }

    protected override void OnViewModelChanged(CompositeDisposable disposables)
    {
        base.OnViewModelChanged(disposables);

        CommentsList.ItemsSource = comments;

        // Holds only the current model's binding; assigning a new disposable disposes the previous
        // one.
        var modelBinding = new SerialDisposable().DisposeWith(disposables);
        ViewModel?.WhenAnyValue(vm => vm.Model)
            .Where(model => model != null)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(model =>
            {
                // The old binding is ended before the clear, so the previous model's stream cannot
                // add items after the list is emptied.
                modelBinding.Disposable = Disposable.Empty;
                comments.Clear();
                
                // Change sets larger than 25 changes are applied to the collection as a single
                // reset instead of item by item.
                modelBinding.Disposable = model.Comments.Connect()
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Bind(comments, resetThreshold: 25)
                    .Subscribe();
                CommentsSectionHeader.SetHeader(model.CommentsTitle);
            }).DisposeWith(disposables);

        // The comments title carries the count, so it is set again whenever the bound list
        // changes.
        comments.ObserveCollectionChanges()
            .Subscribe(_ => CommentsSectionHeader.SetHeader(ViewModel?.Model?.CommentsTitle))
            .DisposeWith(disposables);
        
        // Emits when either Model or its Attachments changes; UpdateFilesSection returns early
        // while Model is null.
        ViewModel?.WhenAnyValue(vm => vm.Model!.Attachments)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateFilesSection())
            .DisposeWith(disposables);
        
        if (ViewModel is null)
            return;
        
        this.BindCommand(ViewModel, vm => vm.CreateNewCommentCommand, v => v.AddNewCommentButton).DisposeWith(disposables);
        // The attachments section shows only when the device has attachments.
        this.OneWayBind(ViewModel, vm => vm.HasAttachments, v => v.AttachmentsContainer.Visibility,
            hasAttachments => hasAttachments ? Visibility.Visible : Visibility.Collapsed).DisposeWith(disposables);
    }
    
    private void UpdateFilesSection()
    {
        if(ViewModel?.Model == null)
            return;

        // Rebuilt from scratch: the old layout is removed and one AttachmentFileLayout holding all
        // attachments is added.
        FilesSection.Children.Clear();
        AttachmentsSectionHeader.SetHeader(ViewModel.Model.AttachmentsTitle);
        
        FilesSection.Children.Add(new AttachmentFileLayout(
            fileManager: ViewModel.FileManager,
            eventBus: ViewModel.EventBus,
            attachmentModels: ViewModel.Model.Attachments,
            attachmentTapAction: HandleAttachmentTap));
    }
    
    private void HandleAttachmentTap(BaseUpdateListModel.AttachmentModel attachmentModel)
    {
        ViewModel?.AttachmentClickedCommand.InvokeCommand(attachmentModel);
    }

    /// <summary>
    /// Only the first added item of the comment type is used; a change that only removes a
    /// selection does nothing.
    /// </summary>
    private void DeviceCommentListOnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selected = e.AddedItems.OfType<DeviceCommentsListModel.CommentModel>()
            .FirstOrDefault();
        
        if(selected != null)
            ViewModel?.ShowCommentDetailsCommand.InvokeCommand(selected.CommentId);
    }
}

/*
 * Wraps one update record for display in a list, computing its header, timestamp text and
 * attachment items once, in the constructor. Clicks go through ClickCommand to an optional
 * handler, which is kept only when the item is marked clickable. Each attachment becomes its own
 * item that shares the file manager and the attachment click handler.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;

namespace LordaLin.Imms.Wpf.View.Utilities;

public class UpdateListItem : ReactiveObject
{
	/// <summary>
	/// Recomputed from the model on every read and never raises a change notification, so bindings
	/// see only the value at the time they read it.
	/// </summary>
	public bool DisplayWorkTicketHeader => !this.Model.ResolveHideRelatedObjectInformationContainer;

	public string Header { get; }
	public BaseUpdateListModel.UpdateModel Model { get; }
	public string CreatedOn { get; }
	public bool IsClickable { get; }
    public DynamicData.Binding.IObservableCollection<UpdateAttachmentListItem> Attachments { get; } = new DynamicData.Binding.ObservableCollectionExtended<UpdateAttachmentListItem>();
	public ReactiveCommand<Unit, Unit> ClickCommand { get; }
    
    private readonly Action<BaseUpdateListModel.UpdateModel> clickHandler;

    public UpdateListItem(
        BaseUpdateListModel.UpdateModel model,
        LordaLin.Imms.Utilities.IFileManager fileManager,
        Action<BaseUpdateListModel.UpdateModel>? clickHandler = null,
        Action<BaseUpdateListModel.AttachmentModel>? attachmentClickHandler = null,
        bool showMoreIndicator = true,
        bool showAttachmentMoreIndicator = true)
    {
        this.Model = model ?? throw new ArgumentNullException(nameof(model));
        this.Header = model.GenerateTitle();
        // The format uses a 12-hour clock with an AM/PM marker and a two-digit year, so 14:05
        // shows as 02:05 PM.
        this.CreatedOn = model.Created.ToString("MM/dd/yy hh:mm tt");
        this.Attachments.Load(model.AttachmentModels.Select(it =>
        {
            return new UpdateAttachmentListItem(it, fileManager, attachmentClickHandler, showAttachmentMoreIndicator);
        }));
        // Clickable only when both a handler exists and the more indicator is shown. Passing
        // showMoreIndicator false disables clicks even when a handler is given.
        this.IsClickable = showMoreIndicator && clickHandler != null;
        // The handler is dropped when not clickable, so running ClickCommand on such an item does
        // nothing.
        this.clickHandler = IsClickable ? clickHandler : null;
        // The command is always created and can always execute. Whether anything happens is
        // decided by the stored handler inside OnClick.
        this.ClickCommand = ReactiveCommand.Create(this.OnClick);
    }

    private void OnClick()
    {
        // Passes the original model, not this wrapper, to the handler.
        this.clickHandler?.Invoke(this.Model);
    }
}

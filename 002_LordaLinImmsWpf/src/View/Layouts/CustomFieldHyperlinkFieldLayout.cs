/*
 * Lists a custom field's hyperlink values with the HyperlinkFieldTemplate. UpdateItems rebuilds
 * one HyperlinkFieldValueItem per visible value. Clicking an item opens its text as a link in a
 * browser, after a confirmation shown through the manager's message presenter.
 */
using System.Reactive;
using System.Reactive.Disposables;
using DynamicData;
using LordaLin.Imms.Models;
using ReactiveUI;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;

namespace LordaLin.Imms.Wpf.View.Layouts;

public sealed class CustomFieldHyperlinkFieldLayout : CustomFieldLayout
{
    private readonly ICustomFieldFileManager customFieldFileManager;

    public CustomFieldHyperlinkFieldLayout(CustomField customField, CompositeDisposable disposables,
        ICustomFieldFileManager customFieldFileManager) : base(customField, disposables)
    {
        this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        InitializeComponent();
    }

    protected override string TemplateKey => "HyperlinkFieldTemplate";

    protected override void UpdateItems()
    {
        // The new rows are built before the collection is cleared. Each row gets OnValueChanged,
        // so edits to the link text notify the layout's listeners.
        var items = CustomField.VisibleValues.Select(cfValue =>
                new HyperlinkFieldValueItem(CustomField, cfValue, customFieldFileManager, OnDeleteButtonClick,
                    OnValueChanged))
            .ToList();

        CustomFieldValueItems.Clear();
        CustomFieldValueItems.AddRange(items);
    }

    public sealed class HyperlinkFieldValueItem : CustomFieldItem<string>
    {
        private readonly ICustomFieldFileManager customFieldFileManager;

        public HyperlinkFieldValueItem(CustomField customField, CustomFieldValue customFieldValue,
            ICustomFieldFileManager customFieldFileManager,
            Action<CustomFieldItem> deleteButtonClickCallback,
            Action onValueChanged) : base(customField, customFieldValue, deleteButtonClickCallback, onValueChanged)
        {
            this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
            // Clicking a row runs OnItemClick.
            ClickCommand = ReactiveCommand.Create(OnItemClick);
        }

        public ReactiveCommand<Unit, Unit> ClickCommand { get; }

        private void OnItemClick()
        {
            // FieldValue is passed as the address. The confirmation and the browser launch run
            // without being awaited.
            BrowserUtils.OpenBrowserConfirm(FieldValue, customFieldFileManager.MessagePresenter).RunAndForget();
        }
    }
}

/*
 * Shows one custom field as a list of editable value rows and keeps that list in step with the
 * field's values. The constructor binds the row container to CustomFieldValueItems. Configure must
 * then be called to pick the row template, wire the add button and subscribe to load, unload,
 * case-enabled and bulk-delete changes, and those subscriptions go into the caller's
 * CompositeDisposable. Adding and deleting go through the field's Values, and UpdateItems rebuilds
 * every row from VisibleValues afterwards. CustomFieldItem wraps one value for the row template,
 * and CustomFieldItem<T> writes typed edits back into that value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DynamicData.Binding;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Telerik.Windows.Controls;

namespace LordaLin.Imms.Wpf.View.Layouts;

public abstract partial class CustomFieldLayout : UserControl
{
    /// <summary>
    /// Bound from XAML through DataContext; it forwards to the action given to Configure and does
    /// nothing before Configure has run.
    /// </summary>
    public ReactiveCommand<Unit, Unit> CreateCaseCommand { get; }
    private Action<CustomField> createCaseAction;
    
    public CustomField CustomField { get; }

    /// <summary>
    /// Key of the row DataTemplate in this control's Resources; Configure casts the lookup with
    /// "as", so a key that is missing or not a DataTemplate leaves ItemTemplate null.
    /// </summary>
    protected abstract string TemplateKey { get; }

    /// <summary>
    /// When true, an empty field still shows the add button even if it is single-instance or has
    /// reached its limit.
    /// </summary>
    protected virtual bool ShowAddRowForFirstValue => false;

    /// <summary>
    /// Owned by the caller; disposing it ends the Loaded, Unloaded and property subscriptions made
    /// in Configure.
    /// </summary>
    protected readonly CompositeDisposable Disposables; 
    /// <summary>
    /// Cleared and refilled on each rebuild, so row objects and their state do not survive
    /// UpdateItems.
    /// </summary>
    protected readonly IObservableCollection<CustomFieldItem> CustomFieldValueItems = new ObservableCollectionExtended<CustomFieldItem>();
    /// <summary>
    /// These two are read from the attribute once at construction; ShouldDisplayAddRow does not see
    /// later changes to the model.
    /// </summary>
    private readonly int? instanceCountMax;
    private readonly bool multiInstance;
    /// <summary>
    /// Each row captures the current delegate when it is built, so rows built before this is
    /// assigned keep a null callback until the next rebuild.
    /// </summary>
    public Action OnValueChanged;

    protected CustomFieldLayout(CustomField customField, CompositeDisposable disposables)
    {
        CustomField = customField ?? throw new ArgumentNullException(nameof(customField));
        Disposables = disposables ?? throw new ArgumentNullException(nameof(disposables));
        // InitializeComponent must run before LayoutControl and the other named parts are touched
        // below.
        InitializeComponent();
        DataContext = this;
        LayoutControl.FieldsContainer.ItemsSource = CustomFieldValueItems;
        instanceCountMax = customField.TypeAttributeModel.InstanceCountMax;
        multiInstance = customField.TypeAttributeModel.Attribute.MultiInstance;
        CreateCaseCommand = ReactiveCommand.Create(OnCreateCaseButtonClick);
    }
    
    /// <summary>
    /// Each call adds a new set of subscriptions, so it is meant to run once after construction.
    /// </summary>
    public virtual void Configure(Action<CustomField> action)
    {
        createCaseAction = action;
        UpdateItems();
        LayoutControl.FieldsContainer.ItemTemplate = this.Resources[TemplateKey] as DataTemplate;
        AddDeleteValuesRowIfNeeded();
        AddButton.AddCommand = ReactiveCommand.Create(OnAddButtonClick);
        this.Events().Loaded.Subscribe(_ => OnLoaded()).DisposeWith(Disposables);
        this.Events().Unloaded.Subscribe(_ => OnUnloaded()).DisposeWith(Disposables);
        // WhenAnyValue emits the current value on subscribe, so both of these queue another
        // rebuild right after Configure; ObserveOn keeps every rebuild on the UI thread even when
        // the property is set elsewhere.
        this.WhenAnyValue(cfl => cfl.CustomField.IsCreateFieldCaseEnabled).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => UpdateItems()).DisposeWith(Disposables);
        CustomField.WhenAnyValue(cf => cf.BulkDeletePreviousValues).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => {
                // Visibility and colours are set first; the rows rebuilt next recompute IsEditable
                // from UpdateForbidden.
                UpdateForBulkDelete();
                UpdateItems();
            }).DisposeWith(Disposables);
    }

    protected virtual void OnLoaded()
    {
        if (CustomField is null)
            return;
        if (CustomField.Values != null)
        {
            // Removing before adding keeps a single handler when Loaded fires more than once for
            // the same control.
            CustomField.Values.CollectionChanged -= HandleValuesChanged;
            CustomField.Values.CollectionChanged += HandleValuesChanged;
        }

        // The toggle is only shown for bulk edits whose items differ, the same condition
        // AddDeleteValuesRowIfNeeded checks.
        if (!CustomField.BulkHasDifferentValues)
            return;
        DeleteBulkValuesToggleSwitch.Checked += OnBulkDeleteValuesToggleSwitchChecked;
        DeleteBulkValuesToggleSwitch.Unchecked += OnBulkDeleteValuesToggleSwitchChecked;
    }

    protected virtual void OnUnloaded()
    {
        if (CustomField is null)
            return;
        if (CustomField.Values != null)
        {
            // Detaching here stops rebuilds while the control is out of the visual tree.
            CustomField.Values.CollectionChanged -= HandleValuesChanged;
        }

        if (!CustomField.BulkHasDifferentValues)
            return;
        DeleteBulkValuesToggleSwitch.Checked -= OnBulkDeleteValuesToggleSwitchChecked;
        DeleteBulkValuesToggleSwitch.Unchecked -= OnBulkDeleteValuesToggleSwitchChecked;
    }

    protected virtual void UpdateItems()
    {
        // The new rows are built before the old ones are cleared, and each row evaluates its
        // button flags against the field's state at this moment.
        var customFieldValues = CustomField.VisibleValues.Select(cfValue =>
            new CustomFieldItem(CustomField, cfValue, OnDeleteButtonClick, OnValueChanged)).ToList();
        CustomFieldValueItems.Clear();
        CustomFieldValueItems.AddRange(customFieldValues);
        // The add button is shown or collapsed on every rebuild to follow ShouldDisplayAddRow.
        if (ShouldDisplayAddRow())
            AddButton.Visibility = Visibility.Visible;
        else
            AddButton.Visibility = Visibility.Collapsed;
    }

    protected virtual void OnAddButtonClick()
    {
        var customFieldValue = new CustomFieldValue
        {
            Attribute = CustomField.TypeAttributeModel.Attribute,
            Uuid = Guid.NewGuid().ToString()
        };
        // Adding raises CollectionChanged, whose handler (attached in OnLoaded) rebuilds the rows,
        // so the new value's row is expected to be last when it is focused; the [^1] index needs
        // at least one row.
        CustomField.Values.Add(customFieldValue);
        CustomFieldValueItems[^1].SetFocus();
    }

    protected virtual void OnDeleteButtonClick(CustomFieldItem customFieldItem)
    {
        // Saved values stay in Values and are only flagged, so no CollectionChanged fires and the
        // rows must be rebuilt here; new values are removed and the handler rebuilds them.
        if (!customFieldItem.CustomFieldValue.IsNew)
        {
            customFieldItem.CustomFieldValue.IsDeleted = true;
            UpdateItems();
        }
        else
            CustomField.Values.Remove(customFieldItem.CustomFieldValue);
        OnValueChanged?.Invoke();
    }
    
    protected virtual void UpdateForBulkDelete()
    {
        // SetResourceReference keeps the brush as a dynamic resource, so theme changes still apply
        // to the title and description.
        LayoutControl.FieldsContainer.Visibility = CustomField.UpdateForbidden
            ? Visibility.Collapsed
            : Visibility.Visible;
        var key = CustomField.UpdateForbidden ? "DisabledContentBrush" : "LabelPrimary";
        TitleLabel.SetResourceReference(ForegroundProperty, key);
        DescriptionTextBlock.SetResourceReference(TextBlock.ForegroundProperty, key);
    }

    /// <summary>
    /// Checks run in order: read-only hides it, then an empty field with ShowAddRowForFirstValue
    /// shows it, single-instance hides it, no limit shows it, and a new-file allowance shows it.
    /// Otherwise a limit of 3 with 2 visible values gives 2 &lt; 3 and shows it, and 3 values hide
    /// it.
    /// </summary>
    protected bool ShouldDisplayAddRow()
    {
        if (CustomField.IsReadOnly)
            return false;
        if (ShowAddRowForFirstValue && !CustomField.VisibleValues.Any())
            return true;
        if (!multiInstance)
            return false;
        if (!instanceCountMax.HasValue)
            return true;
        if (CustomField.GetMaxAllowedNewFiles() > 0)
            return true;
        return CustomField.VisibleValues.Count < instanceCountMax.Value;
    }

    protected static async Task HandleCopyPreviousValuesClick(CustomField customField)
    {
        // Confirmation is asked only when some visible value is non-null; a null presenter result
        // or a false answer cancels without copying.
        if (customField.VisibleValues.Any(it => it.Value != null))
        {
            var result = await Imms.App.Services.GetRequiredService<IMessagePresenter>()
                .PresentContinueCancel(AppResources.ReplaceCurrentFieldValue, true);
            if (result == null || !await result.Result) return;
        }
        customField.CopyPreviousValues();
    }

    private void HandleValuesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        UpdateItems();
    }

    private void OnCreateCaseButtonClick()
    {
        createCaseAction?.Invoke(CustomField);
    }

    private void AddDeleteValuesRowIfNeeded()
    {
        if (!CustomField.BulkHasDifferentValues)
            return;
        // Sets IsChecked from the model; the handlers that write the toggle back to the model are
        // attached in OnLoaded.
        DeleteBulkValuesContainer.Visibility = Visibility.Visible;
        DeleteBulkValuesTextBlock.Text = CustomField.GetDeleteValuesLabelText();
        DeleteBulkValuesToggleSwitch.IsChecked = CustomField.BulkDeletePreviousValues;
    }

    private void OnBulkDeleteValuesToggleSwitchChecked(object sender, RoutedEventArgs e)
    {
        // Checked and Unchecked both route here; a null IsChecked counts as false, and setting the
        // property triggers the bulk-delete subscription in Configure.
        if (sender is RadToggleSwitchButton radToggleSwitchButton)
            CustomField.BulkDeletePreviousValues = radToggleSwitchButton.IsChecked ?? false;
    }

    /// <summary>
    /// Its button flags are set once in the constructor, which is why the layout rebuilds all rows
    /// instead of updating them in place.
    /// </summary>
    public class CustomFieldItem : ModelObject
    {
        private readonly Action<CustomFieldItem> deleteButtonClickCallback;
        private readonly Action<CustomFieldItem> renameButtonClickCallback;
        private readonly Action<CustomFieldItem, string> onBarcodeScanned;
        protected readonly CustomField CustomField;
        protected object DefaultValue { get; }
        public bool IsEditable { get; }

        private bool showDeleteButton;
        public bool ShowDeleteButton
        {
            get => showDeleteButton;
            set => SetProperty(ref showDeleteButton, value);
        }

        private bool showRenameButton;
        public bool ShowRenameButton
        {
            get => showRenameButton;
            set => SetProperty(ref showRenameButton, value);
        }

        private bool showScanBarcodeButton;

        public bool ShowScanBarcodeButton
        {
            get => showScanBarcodeButton;
            set => SetProperty(ref showScanBarcodeButton, value);
        }

        public bool IsFocused { get; private set; }

        public string FileName => CustomFieldValue?.StringValue() ?? string.Empty;
        public CustomFieldValue CustomFieldValue { get; }
        protected readonly Action OnValueChanged;
        public ReactiveCommand<Unit, Unit> RenameItemCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteItemCommand { get; }
        public ReactiveCommand<Unit, Unit> ScanBarcodeCommand { get; }

        public CustomFieldItem(
            CustomField customField,
            CustomFieldValue customFieldValue,
            Action<CustomFieldItem> deleteButtonClickCallback,
            Action onValueChanged,
            Action<CustomFieldItem> renameButtonClickCallback = null,
            Action<CustomFieldItem, string> onBarcodeScanned = null)
        {
            CustomField = customField ?? throw new ArgumentNullException(nameof(customField));
            CustomFieldValue = customFieldValue ?? throw new ArgumentNullException(nameof(customFieldValue));
            this.deleteButtonClickCallback = deleteButtonClickCallback;
            this.renameButtonClickCallback = renameButtonClickCallback;
            this.onBarcodeScanned = onBarcodeScanned;
            OnValueChanged = onValueChanged;
            // Evaluated once here; for example, with a single visible value ShowDeleteButton is
            // false, so the last row cannot be deleted.
            IsEditable = !customField.IsReadOnly && !customField.UpdateForbidden;
            ShowDeleteButton = !customField.IsReadOnly && customField.VisibleValues.Count > 1;
            ShowRenameButton = customFieldValue.IsNewFile && !customFieldValue.IsDefault;
            ShowScanBarcodeButton = !customField.IsReadOnly && onBarcodeScanned != null;
            DefaultValue = customField.TypeAttributeModel?.DefaultValue;
            DeleteItemCommand = ReactiveCommand.Create(OnDeleteButtonClick);
            RenameItemCommand = ReactiveCommand.Create(OnRenameButtonClick);
            ScanBarcodeCommand = ReactiveCommand.CreateFromTask(OnScanBarcode);
        }

        /// <summary>
        /// Does nothing in the base row; CustomFieldItem&lt;T&gt; clears through FieldValue so the
        /// change is written back.
        /// </summary>
        public virtual void ClearValue()
        {
        }

        public void SetFocus(bool isFocused = true)
        {
            IsFocused = isFocused;
        }

        private void OnDeleteButtonClick()
        {
            deleteButtonClickCallback?.Invoke(this);
        }

        private void OnRenameButtonClick()
        {
            renameButtonClickCallback?.Invoke(this);
        }

        /// <summary>
        /// The scanner is resolved from the app's service provider on every scan, and the result
        /// goes to onBarcodeScanned only when one was supplied.
        /// </summary>
        private async Task OnScanBarcode()
        {
            var barcode = await Imms.App.Services.GetRequiredService<IBarcodeScanner>().Scan();
            onBarcodeScanned?.Invoke(this, barcode);
        }
    }

    public class CustomFieldItem<T> : CustomFieldItem
    {
        protected T fieldValue;
        /// <summary>
        /// Every set writes through to CustomFieldValue.Value and reports OnValueChanged, even when
        /// SetProperty finds the value unchanged.
        /// </summary>
        public T FieldValue
        {
            get => fieldValue;
            set
            {
                SetProperty(ref fieldValue, value);
                UpdateCustomFieldValue();
            }
        }

        protected CustomFieldItem(
            CustomField customField,
            CustomFieldValue customFieldValue,
            Action<CustomFieldItem> deleteButtonClickCallback,
            Action onValueChanged,
            Action<CustomFieldItem> renameButtonClickCallback = null,
            Action<CustomFieldItem, string> onBarcodeScanned = null)
            : base(customField, customFieldValue, deleteButtonClickCallback, onValueChanged, renameButtonClickCallback, onBarcodeScanned)
        {
            // The backing field is filled directly so loading reports no change; a stored value of
            // another type or null becomes default(T), for example null for long?.
            fieldValue = customFieldValue.Value is T v ? v : default(T);
        }

        /// <summary>
        /// Going through the property writes the cleared value back to the model and raises
        /// OnValueChanged.
        /// </summary>
        public override void ClearValue()
        {
            FieldValue = default;
        }

        protected virtual void UpdateCustomFieldValue()
        {
            CustomFieldValue.Value = fieldValue;
            OnValueChanged?.Invoke();
        }
    }
}

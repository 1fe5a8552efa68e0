/*
 * Fills stack panels from custom-field groups in three ways: editable fields with live header
 * visibility, read-only value layouts, and native form sections for one page. Each method clears
 * the panel first, so calling it again replaces what it shows. Editable views come from
 * CustomFieldFactory. Only AddCustomFields keeps per-panel subscriptions, held in a weak table
 * keyed by the panel, so that a rebuild can end the previous fields' subscriptions.
 */
using LordaLin.Imms.Wpf.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;

namespace LordaLin.Imms.Wpf.View.Extensions;

public static class StackPanelExtensions
{
    // The subscriptions of the fields each panel shows, ended when the panel is rebuilt.
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<StackPanel, CompositeDisposable> panelFieldDisposables = new();

    public static void AddCustomFields(this StackPanel panel, EntityDetailsModel entityDetails, ICustomFieldFileManager customFieldFileManager, IAutoCompleteProvider autoCompleteProvider, EntityCustomFieldsModel model, Action onValueChanged, CompositeDisposable disposables)
    {
        ArgumentNullException.ThrowIfNull(panel);
        ArgumentNullException.ThrowIfNull(customFieldFileManager);
        ArgumentNullException.ThrowIfNull(autoCompleteProvider);
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(disposables);

        panel.Children.Clear();
        // The cleared fields' subscriptions end with them; the new fields' end at the next rebuild
        // or with the parent's disposables.
        if (panelFieldDisposables.TryGetValue(panel, out var clearedFieldDisposables))
            disposables.Remove(clearedFieldDisposables);
        // Chaining the new set into the parent means disposing the parent also ends these fields.
        var fieldDisposables = new CompositeDisposable().DisposeWith(disposables);
        // AddOrUpdate replaces the old entry, so the next rebuild finds and removes this set.
        panelFieldDisposables.AddOrUpdate(panel, fieldDisposables);
        // This runs on every rebuild, before the factory builds any field view.
        model.InitializeFieldReferences();
        // The factory gets the per-rebuild set rather than the parent, so view subscriptions end
        // at the next rebuild.
        var factory = new CustomFieldFactory(entityDetails, customFieldFileManager, autoCompleteProvider, onValueChanged, fieldDisposables);

        foreach (var group in model.Groups)
        {
            // A group missing from the map gets an empty default and is skipped. For example, a
            // group with three fields, two of them forbidden for viewing, gets a header and one
            // view.
            var customFields = model.GroupTypeMap.GetOrDefault(group, []).Where(it => !it.IsViewingForbidden).ToArray();
            if (customFields.Length == 0)
                continue;

            var sectionHeader = new SectionHeaderLayout(group.Name);
            // The header's visibility follows group.IsVisible live, so it is not filtered out at
            // build time.
            sectionHeader.SetBinding(UIElement.VisibilityProperty, new Binding
            {
                Source = group,
                Path = new PropertyPath(nameof(CustomFieldGroup.IsVisible)),
                Converter = new BoolToVisibilityConverter(),
                Mode = BindingMode.OneWay,
            });
            panel.Children.Add(sectionHeader);

            foreach (var customField in customFields)
                panel.Children.Add(factory.GetView(customField));
        }
    }

    public static void AddCustomFieldValues(this StackPanel panel, EntityDetailsModel entityDetails, ICustomFieldFileManager customFieldFileManager, EntityCustomFieldsModel model, Action saveAction, CompositeDisposable disposables)
    {
        ArgumentNullException.ThrowIfNull(panel);
        ArgumentNullException.ThrowIfNull(entityDetails);
        ArgumentNullException.ThrowIfNull(customFieldFileManager);
        ArgumentNullException.ThrowIfNull(model);
        ArgumentNullException.ThrowIfNull(disposables);

        panel.Children.Clear();

        // Unlike AddCustomFields, visibility here is checked once at build time, so a later change
        // needs another call.
        foreach (var group in model.Groups.Where(it => it.IsVisible))
        {
            var customFields = model.GroupTypeMap.GetOrDefault(group, []).Where(it => !it.IsViewingForbidden).ToArray();
            if (customFields.Length == 0)
                continue;

            panel.Children.Add(new SectionHeaderLayout(group.Name));

            // Fields are filtered by IsVisible only after the header is added. A visible group
            // whose two viewable fields are both invisible therefore shows a header with nothing
            // under it.
            foreach (var customField in customFields.Where(it => it.IsVisible))
                panel.Children.Add(new CustomFieldValuesLayout(customField, entityDetails, customFieldFileManager, saveAction, disposables));
        }
    }

    /// <summary>
    /// Adds the relevant <see cref="StackPanel"/> for a given collection of <see cref="CustomFieldGroup"/> and <see cref="CustomField"/>. 
    /// </summary>
    /// <param name="panel">The panel to add the native form into.</param>
    /// <param name="entityDetails">The entity details.</param>
    /// <param name="customFieldFileManager">The <see cref="ICustomFieldFileManager"/>.</param>
    /// <param name="pageGroups">All <see cref="CustomFieldGroup"/>s on the given form page index.</param>
    /// <param name="groupTypeMap">An association of <see cref="CustomFieldGroup"/> and <see cref="CustomField"/></param>
    /// <param name="createCaseAction">The create case action.</param>
    /// <param name="disposables">the <see cref="CompositeDisposable"/> from the parent.</param>
    /// <param name="formDisplayType">Defines the setup of a form Field.</param>
    public static void AddFormFields(
        this StackPanel panel,
        EntityDetailsModel entityDetails,
        ICustomFieldFileManager customFieldFileManager,
        IAutoCompleteProvider autoCompleteProvider,
        IList<CustomFieldGroup> pageGroups,
        IDictionary<CustomFieldGroup, ICollection<CustomField>> groupTypeMap,
        Action<CustomField> createCaseAction,
        CompositeDisposable disposables,
        FormDisplayType formDisplayType,
        Action? onValueChanged = null)
    {
        ArgumentNullException.ThrowIfNull(panel);
        ArgumentNullException.ThrowIfNull(entityDetails);
        ArgumentNullException.ThrowIfNull(customFieldFileManager);
        ArgumentNullException.ThrowIfNull(pageGroups);
        ArgumentNullException.ThrowIfNull(groupTypeMap);
        ArgumentNullException.ThrowIfNull(createCaseAction);
        ArgumentNullException.ThrowIfNull(disposables);

        panel.Children.Clear();

        // AllFields gets every field in the map, across all groups and not just pageGroups, and
        // all fields share this one array.
        var customFields = groupTypeMap.SelectMany(it => it.Value).ToArray();
        foreach (var customField in customFields)
            customField.AllFields = customFields;

        // This factory and every section use the parent's disposables directly, so their
        // subscriptions last until the parent is disposed.
        var factory = new CustomFieldFactory(entityDetails, customFieldFileManager, autoCompleteProvider, onValueChanged, disposables);
        foreach (var group in pageGroups)
        {
            var layout = new NativeFormSectionLayout(group);
            layout.OnActivated(disposables);
            // A page group missing from the map still adds an empty section.
            foreach (var customField in groupTypeMap.GetOrDefault(group, []))
            {
                // The display type is set on the field before its view is built.
                customField.FormDisplayType = formDisplayType;
                layout.AddChildControl(factory.GetView(customField, createCaseAction));
            }

            panel.Children.Add(layout);
        }
    }
}

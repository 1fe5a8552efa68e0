/*
 * Builds the editor layout for a custom field from its attribute data type and wires it to a
 * shared change callback. Each constructor dependency goes only to the layouts that take it. Every
 * layout receives the same CompositeDisposable that was given to the factory.
 */
using System.Reactive.Disposables;
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Wpf.View.Layouts;

namespace LordaLin.Imms.Wpf.View;

public sealed class CustomFieldFactory
{
    /// <summary>
    /// Passed only to the File and Signature layouts.
    /// </summary>
    private EntityDetailsModel entityDetails;

    /// <summary>
    /// Assigned to every layout that GetView returns.
    /// </summary>
    private Action onValueChanged;

    private readonly ICustomFieldFileManager customFieldFileManager;

    private readonly IAutoCompleteProvider autoCompleteProvider;

    private readonly CompositeDisposable disposables;

    public CustomFieldFactory(
        EntityDetailsModel entityDetails,
        ICustomFieldFileManager customFieldFileManager,
        IAutoCompleteProvider autoCompleteProvider,
        Action onValueChanged,
        CompositeDisposable disposables)
    {
        // Unlike the other three arguments, entityDetails and onValueChanged are not null-checked,
        // so a null value passes through to the layouts.
        this.entityDetails = entityDetails;
        this.onValueChanged = onValueChanged;

        this.customFieldFileManager = customFieldFileManager ?? throw new ArgumentNullException(nameof(customFieldFileManager));
        this.autoCompleteProvider = autoCompleteProvider ?? throw new ArgumentNullException(nameof(autoCompleteProvider));
        this.disposables = disposables ?? throw new ArgumentNullException(nameof(disposables));
    }

    /// <summary>
    /// Creates the layout, sets its change callback, then calls Configure with the optional
    /// case-creation action, which stays null when not supplied.
    /// </summary>
    public CustomFieldLayout GetView(CustomField customField, Action<CustomField> createCaseAction = null)
    {
        var view = this.GetLayout(customField);

        view.OnValueChanged = this.onValueChanged;

        // The callback is already assigned when Configure runs.
        view.Configure(createCaseAction);

        return view;
    }

    /// <summary>
    /// The autocomplete provider goes to the Double, Money, Email, Long, Phone, Text and plain Url
    /// layouts. Boolean, Choice, Date, Datetime, File, Signature and hyperlink layouts do not get
    /// it. For example, a Url field with ShouldDisplayHyperlink true gets the file manager instead
    /// of the provider.
    /// </summary>
    private CustomFieldLayout GetLayout(CustomField customField)
    {
        // Datatype is nullable, and a field without one throws ArgumentNullException before any
        // layout is created.
        var dataType = customField.TypeAttributeModel.Attribute.Datatype;

        if (dataType is null)
        {
            throw new ArgumentNullException();
        }

        // Date and Datetime share one layout, as do Double and Money. Url uses a hyperlink layout
        // when ShouldDisplayHyperlink is true, and a plain URL editor otherwise. File and Signature
        // layouts also receive the entity details and file manager. Any data type not listed here
        // throws ArgumentOutOfRangeException.
        return dataType.Value switch
        {
            EavDatatype.Boolean
                => new CustomFieldBooleanFieldLayout(customField, this.disposables),

            EavDatatype.Choice
                => new CustomFieldChoiceFieldLayout(customField, this.disposables),

            EavDatatype.Datetime
                => new CustomFieldDateFieldLayout(customField, this.disposables),

            EavDatatype.Date
                => new CustomFieldDateFieldLayout(customField, this.disposables),

            EavDatatype.Double
                => new CustomFieldDoubleFieldLayout(customField, this.autoCompleteProvider, this.disposables),

            EavDatatype.Money
                => new CustomFieldDoubleFieldLayout(customField, this.autoCompleteProvider, this.disposables),

            EavDatatype.Email
                => new CustomFieldEmailFieldLayout(customField, this.autoCompleteProvider, this.disposables),

            EavDatatype.File
                => new CustomFieldFileFieldLayout(customField, this.disposables, this.customFieldFileManager, this.entityDetails),

            EavDatatype.Long
                => new CustomFieldLongFieldLayout(customField, this.autoCompleteProvider, this.disposables),

            EavDatatype.Phone
                => new CustomFieldPhoneFieldLayout(customField, this.autoCompleteProvider, this.disposables),

            EavDatatype.Text
                => new CustomFieldTextFieldLayout(customField, this.autoCompleteProvider, this.disposables),

            EavDatatype.Url
                => !customField.ShouldDisplayHyperlink
                        ? new CustomFieldUrlFieldLayout(customField, this.autoCompleteProvider, this.disposables)
                        : new CustomFieldHyperlinkFieldLayout(customField, this.disposables, this.customFieldFileManager),

            EavDatatype.Signature
                => new CustomFieldSignatureFieldLayout(customField, this.disposables, this.customFieldFileManager, this.entityDetails),

            _ => throw new ArgumentOutOfRangeException()
        };
    }
}

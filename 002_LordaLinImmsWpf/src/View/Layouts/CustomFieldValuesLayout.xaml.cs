/*
 * Builds a read-only view of one custom field: each visible value becomes a display item, and only
 * the first carries the field's name. All items are added to the container in one batch after the
 * loop. File items receive the entity details, the file manager, the save action and the
 * disposables; hyperlink items receive only the file manager.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Map;

namespace LordaLin.Imms.Wpf.View.Layouts;

/// <summary>
/// Interaction logic for CustomFieldValuesLayout.xaml
/// </summary>
public sealed partial class CustomFieldValuesLayout : UserControl
{
    /// <summary>
    /// Character count above which a value or an attribute name is shown as multiline instead of
    /// side by side.
    /// </summary>
    private const int HorizontalDisplayValueLengthLimit = 27;

    public CustomFieldValuesLayout(
        CustomField customField,
        EntityDetailsModel entityDetails,
        ICustomFieldFileManager customFieldFileManager,
        Action saveAction,
        System.Reactive.Disposables.CompositeDisposable disposables)
    {
        ArgumentNullException.ThrowIfNull(customField);
        ArgumentNullException.ThrowIfNull(entityDetails);
        ArgumentNullException.ThrowIfNull(customFieldFileManager);
        ArgumentNullException.ThrowIfNull(disposables);

        InitializeComponent();

        var isFirst = true;

        var items = new List<CustomFieldValueItem>();

        foreach (var customFieldValue in customField.VisibleValues)
        {
            // Files get file items, URL and email values get hyperlinks, and everything else
            // is shown as text.
            if (customFieldValue.IsFile)
            {
                items.Add(new CustomFieldValueFileItem(customFieldValue, isFirst, customField, entityDetails, customFieldFileManager, saveAction, disposables));
            }
            else if (customFieldValue.Attribute.Datatype is EavDatatype.Url or EavDatatype.Email)
            {
                items.Add(new CustomFieldValueHyperlinkItem(customFieldValue, isFirst, customFieldFileManager));
            }
            else
            {
                // Because && binds tighter than ||, this is true for a string value over 27
                // characters, for the first item, or when the attribute name is over 27
                // characters. For example, a second value "short" under the name "Color" gives
                // false.
                items.Add(new CustomFieldValueTextItem(customFieldValue, isFirst)
                {
                    IsMultiline= customFieldValue.Value is string buffer && buffer.Length > HorizontalDisplayValueLengthLimit || (isFirst || customField.AttributeName.Length > HorizontalDisplayValueLengthLimit),
                });
            }

            // Cleared after the first pass, so later items get no field name and no forced
            // multiline.
            isFirst = false;
        }

        CustomFieldValuesContainer.Items.AddRange(items);
    }
}

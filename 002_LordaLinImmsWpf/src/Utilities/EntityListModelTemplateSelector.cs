/*
 * Chooses a list item's data template from the item's runtime type. CaseListModel items get
 * CaseItemTemplate and WorkTicketListModel items get WorkTicketItemTemplate. Any other item falls
 * back to the base selector, which returns null.
 */
using System.Windows;
using System.Windows.Controls;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Wpf.Utilities;

public class EntityListModelTemplateSelector : DataTemplateSelector
{
    public DataTemplate CaseItemTemplate { get; set; }
    public DataTemplate WorkTicketItemTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        var selectedTemplate = item switch
        {
            CaseListModel => CaseItemTemplate,
            WorkTicketListModel => WorkTicketItemTemplate,
            _ => base.SelectTemplate(item, container)
        };
        return selectedTemplate;
    }
}

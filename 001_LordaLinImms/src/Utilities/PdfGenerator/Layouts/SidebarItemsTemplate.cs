/*
 * Item table for the sidebar, which gives the name column weight 1 instead of 2.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities.PdfGenerator.Layouts;

public class SidebarItemsTemplate(ExportItemTable model) : ItemsTemplate(model)
{
    #region Overridden

    protected override int ItemNameWidth => 1;

    #endregion
}

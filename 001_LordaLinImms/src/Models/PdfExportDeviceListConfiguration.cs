/*
 * Stores the device-list export choices: the selected attribute ids, a short most-recently-used
 * list of attribute ids, and flags for optional parts of the generated PDF. Save writes each of
 * these under its own key in the user session store, then lets the base class add the paper
 * settings. Restore does the reverse: it reads the base settings first, then each key, with every
 * flag defaulting to false. UpdateRecentAttributeIds keeps the recent list ordered from oldest to
 * newest, without repeats, and capped in length.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Models;

public sealed class PdfExportDeviceListConfiguration
    : PdfExportConfiguration
{
    /// <summary>
    /// Upper bound on RecentAttributeIds; UpdateRecentAttributeIds drops the oldest entries until
    /// the count is at most this.
    /// </summary>
    private const int MaxRecentAttributeIds = 5;

    //Metadata
    public HashSet<long> SelectedAttributeIds { get; set; }

    /// <summary>
    /// Ordered oldest first and newest last. It can be null after Restore when nothing was stored,
    /// until UpdateRecentAttributeIds creates it.
    /// </summary>
    public LinkedList<long> RecentAttributeIds { get; private set; }



    //Behavior
    public bool GenerateQrCode { get; set; }

    public bool UseSidebar { get; set; }

    public bool GenerateItemsList { get; set; }

    public bool GenerateLegend { get; set; }

    public bool GenerateSlipSheet { get; set; }

    /// <summary>
    /// The setter is private, so in this class only Restore changes it, from the stored value; Save
    /// writes it back unchanged.
    /// </summary>
    public bool ShowLoto { get; private set; }

    public bool GenerateLoto { get; set; }

    public bool GenerateOpenIssues { get; set; }

    public bool OnlySelectedItems { get; set; }


    public override void Save(IHasUserSession hasUserSession) {
        ArgumentNullException.ThrowIfNull(hasUserSession);

        hasUserSession.UserSession.Store.Set(
                "ExportPdfRecentAttributeIds",
                this.RecentAttributeIds
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfLastSelectedAttributeIds",
                this.SelectedAttributeIds
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfGenerateQrCode",
                this.GenerateQrCode
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfUseSidebar",
                this.UseSidebar
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfGenerateItemsList",
                this.GenerateItemsList
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfGenerateLegend",
                this.GenerateLegend
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfShowLotoOption",
                this.ShowLoto
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfGenerateLoto",
                this.GenerateLoto
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfGenerateOpenIssues",
                this.GenerateOpenIssues
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfGenerateSlipSheet",
                this.GenerateSlipSheet
                );
        hasUserSession.UserSession.Store.Set(
                "ExportPdfOnlySelectedItems",
                this.OnlySelectedItems
                );

        base.Save(hasUserSession);
    }

    public override void Restore(IHasUserSession hasUserSession) {
        ArgumentNullException.ThrowIfNull(hasUserSession);

        base.Restore(hasUserSession);

        // There is no fallback here, so this stays null when the key is absent, unlike
        // SelectedAttributeIds below, which becomes an empty set.
        this.RecentAttributeIds = hasUserSession.UserSession.Store.Get<LinkedList<long>>(
                "ExportPdfRecentAttributeIds",
                null
                );
        this.SelectedAttributeIds = hasUserSession.UserSession.Store.Get<HashSet<long>>(
                "ExportPdfLastSelectedAttributeIds",
                null
                ) 
            ?? [];
        this.GenerateQrCode = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfGenerateQrCode",
                false
                );
        this.UseSidebar = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfUseSidebar",
                false
                );
        this.GenerateItemsList = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfGenerateItemsList",
                false
                );
        this.GenerateLegend = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfGenerateLegend",
                false
                );
        this.ShowLoto = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfShowLotoOption",
                false
                );
        this.GenerateLoto = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfGenerateLoto",
                false
                );
        this.GenerateOpenIssues = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfGenerateOpenIssues",
                false
                );
        this.GenerateSlipSheet = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfGenerateSlipSheet",
                false
                );
        this.OnlySelectedItems = hasUserSession.UserSession.Store.Get<bool>(
                "ExportPdfOnlySelectedItems",
                false
                );
    }


    /// <summary>
    /// Moves each given id to the newest end, removing any earlier copy, then trims from the oldest
    /// end until the cap holds. Example: with 1,2,3,4,5 stored and ids 2,6, the list becomes
    /// 1,3,4,5,2, then 1,3,4,5,2,6, and trimming removes 1 to leave 3,4,5,2,6.
    /// </summary>
    public void UpdateRecentAttributeIds(
            IEnumerable<long> ids
            ) {
        this.RecentAttributeIds ??= [];

        foreach (var id in ids) {
            // Remove takes out at most the first matching node and does nothing when the id is
            // absent. Paired with AddLast, this keeps each id once as long as the list held no
            // duplicates to begin with.
            this.RecentAttributeIds.Remove(id);
            this.RecentAttributeIds.AddLast(id);
        }
        while (this.RecentAttributeIds.Count > PdfExportDeviceListConfiguration.MaxRecentAttributeIds) {
            this.RecentAttributeIds.RemoveFirst();
        }
    }
}

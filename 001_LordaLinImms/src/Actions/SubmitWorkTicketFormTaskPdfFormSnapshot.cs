/*
 * Snapshot for PDF form submits. It shows the entity's name and id, and exposes the form data file
 * through IHasActionWithWorkFormDataFile.
 */
namespace LordaLin.Imms.Actions;

public sealed class SubmitWorkTicketFormTaskPdfFormSnapshot : WorkTicketFormTaskUpdateSnapshot<WTFormTaskSubmitPDF>, IHasActionWithWorkFormDataFile
{
    public override string Description => $"Work Ticket Form Task Submit PDF Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
    /// <summary>
    /// Null when Action, FormData or File is null.
    /// </summary>
    public FileMetaData_DTO? WorkFormDataFile => Action?.FormData?.File;
}

/*
 * Snapshot for a PM task PDF form submission, which exposes the action's form file through
 * IHasActionWithWorkFormDataFile.
 */
namespace LordaLin.Imms.Actions;

public sealed class SubmitPmTaskPdfFormSnapshot : PmTaskUpdateSnapshot<PMTaskSubmitPDFForm>, IHasActionWithWorkFormDataFile
{
    /// <inheritdoc cref="IDescribable.Description"/>
    public override string Description => $"PM Task Submit PDF Form: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";

    /// <summary>
    /// Null when the action or its form data is not set.
    /// </summary>
    public FileMetaData_DTO? WorkFormDataFile => Action?.FormData?.File;
}

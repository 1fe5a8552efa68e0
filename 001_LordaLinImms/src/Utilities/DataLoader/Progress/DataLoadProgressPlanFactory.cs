using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities.DataLoader.Progress;

/// <summary>
/// Builds <see cref="DataLoadProgressPlan"/> instances for the specific workflow being executed.
///
/// The plan describes:
/// - The ordered steps that will be processed (UI-facing step sequence), and
/// - How to map a *single step occurrence* to a <see cref="ProgressUpdate"/> (UI-facing formatter).
///
/// IMPORTANT:
/// <see cref="DataLoadProgressSequence"/> is a logical step list, not a strictly-increasing function over the
/// execution path. Steps repeat intentionally (for example, multi-contract ALL-loads run the per-contract
/// workflow once per contract). Formatters MUST treat each emitted step as a unique UI event; "index of first
/// occurrence" is not a valid progress percentage.
/// </summary>
public static class DataLoadProgressPlanFactory
{
    private static readonly IDataLoadProgressFormatter StepFormatter = new StepDataLoadProgressFormatter();

    /// <summary>
    /// Picks the step sequence that matches the configured loader type. All plans share one
    /// stateless formatter.
    /// </summary>
    public static DataLoadProgressPlan Create(DataLoadConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // ByAssignment needs a MyWork or AllWork subtype. Any other subtype, like an unknown
        // loader type, falls to the throwing default arm.
        DataLoadProgressSequence sequence = configuration.DataLoaderType switch
        {
            DataLoaderType.Contract => DataLoadProgressSequenceContract.Sequence,
            DataLoaderType.ProductionCell => DataLoadProgressSequenceProductionCell.Sequence,

            DataLoaderType.ByAssignment when configuration.DataLoaderSubType == DataLoaderSubType.MyWork => DataLoadProgressSequenceSustainmentMyWork.Sequence,
            DataLoaderType.ByAssignment when configuration.DataLoaderSubType == DataLoaderSubType.AllWork => DataLoadProgressSequenceSustainmentAllWork.Sequence,

            DataLoaderType.ByCategory => DataLoadProgressSequenceCaseByCategory.Sequence,
            DataLoaderType.UserCases => DataLoadProgressSequenceUserCases.Sequence,

            _ => throw new ArgumentOutOfRangeException(nameof(configuration.DataLoaderType), configuration.DataLoaderType, AppResources.InvalidDataLoaderTypeReceived),
        };

        return new DataLoadProgressPlan(sequence, StepFormatter);
    }
}

using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities.DataLoader.Progress;

/// <summary>
/// Formats progress updates using a step-based UI strategy.
///
/// This formatter implements the REQUIRED multi-contract progress semantics:
/// - A progress sequence describes the ordered *logical* steps of a workflow.
/// - `DataLoadProgressStep` values MAY repeat within the sequence.
/// - The progress indicator MUST treat each step occurrence as a unique UI event.
///
/// For multi-contract runs ("Load All Contracts"), the worker executes the per-contract workflow once per contract.
/// The logical per-contract step names are the same for every contract, so indexing by step *occurrence* would reset
/// the indicator for each contract and would ignore the derived `{NIndex}` / `{NCount}` tokens.
///
/// Therefore, for multi-contract workflows this formatter derives a monotonic,
/// totalized index from the known multi-contract layout:
/// `index = prefix + ((contractIndex - 1) * perContract) + stepIndexWithinContract`
/// </summary>
public sealed class StepDataLoadProgressFormatter : IDataLoadProgressFormatter
{
    /// <summary>
    /// A fixed, explicit step-level layout for the "Contract" multi-contract workflow:
    /// a prefix that runs once, the steps repeated for every contract, and a suffix that runs after all contracts.
    /// </summary>
    private static readonly MultiContractLayout ContractMultiContractLayout = MultiContractLayout.Create(
        prefix:
        [
            DataLoadProgressStep.SynchronizingStaticData,
            DataLoadProgressStep.RemovingDeletedAssets,
            DataLoadProgressStep.RemovingDeletedCases
        ],
        perContract:
        [
            DataLoadProgressStep.LoadingDrawingSetsAndDrawingsBeforeContractData,
            DataLoadProgressStep.LoadingContract,
            DataLoadProgressStep.LoadingLocations,
            DataLoadProgressStep.LoadingDrawingSetsAndDrawingsAfterLocations
        ],
        suffix:
        [
            DataLoadProgressStep.LoadingContractSpecificData,
            DataLoadProgressStep.LoadingAccModels,
            DataLoadProgressStep.LoadingDeviceData,
            DataLoadProgressStep.LoadingActivities,
            DataLoadProgressStep.LoadingDrawingDeviceMappings,
            DataLoadProgressStep.GeneratingDeviceBorderColorCache,
            DataLoadProgressStep.GeneratingDrawingDownloads,
            DataLoadProgressStep.ResolvingWorkForms
        ]);

    /// <summary>
    /// A fixed, explicit step-level layout for the "ProductionCell" multi-contract workflow:
    /// a prefix that runs once, the steps repeated for every contract, and a suffix that runs after all contracts.
    /// </summary>
    private static readonly MultiContractLayout ProductionCellMultiContractLayout = MultiContractLayout.Create(
        prefix:
        [
            DataLoadProgressStep.SynchronizingStaticData,
            DataLoadProgressStep.RemovingDeletedAssets,
            DataLoadProgressStep.RemovingDeletedCases
        ],
        perContract:
        [
            DataLoadProgressStep.LoadingProductionCells,
            DataLoadProgressStep.LoadingFormTasks,
            DataLoadProgressStep.LoadingTasks,
            DataLoadProgressStep.LoadingUpdatedDevices,
            DataLoadProgressStep.LoadingLocations,
            DataLoadProgressStep.LoadingDrawingSetsAndDrawingsAfterLocations
        ],
        suffix:
        [
            DataLoadProgressStep.LoadingContractSpecificData,
            DataLoadProgressStep.LoadingDeviceData,
            DataLoadProgressStep.LoadingDeviceTransitions,
            DataLoadProgressStep.LoadingDrawingDeviceMappings,
            DataLoadProgressStep.LoadingAccModels,
            DataLoadProgressStep.LoadingOpenCases,
            DataLoadProgressStep.GeneratingDeviceBorderColorCache,
            DataLoadProgressStep.GeneratingDrawingDownloads,
            DataLoadProgressStep.ResolvingWorkForms
        ]);

    /// <summary>
    /// Fills in StepLabel, SecondaryMessage, Progress and IndicatorStyle on the update passed in,
    /// and returns that same update.
    /// </summary>
    public ProgressUpdate Format(DataLoadProgressStep progressStep, ProgressUpdate update, DataLoadProgressSequence sequence, DataLoadProgressTokens tokens)
    {
        ArgumentNullException.ThrowIfNull(update);
        ArgumentNullException.ThrowIfNull(sequence);

        int totalSteps = sequence.TotalSteps;

        // An empty sequence would divide by zero in the percentage below, so it is rejected here.
        if (totalSteps <= 0)
        {
            throw new InvalidOperationException("Progress sequence must contain at least one step.");
        }

        // An empty or whitespace label falls back to Message, so the "Step x of y" text always has
        // a label.
        update.StepLabel = string.IsNullOrWhiteSpace(update.StepLabel) ? update.Message : update.StepLabel;

        // Totalized indexing applies only to the Contract and ProductionCell sequences with more
        // than one contract. Everything else uses the plain sequence index below.
        if (TryGetMultiContractLayout(sequence, out MultiContractLayout? layout) && TryGetMultiContractStepProgress(layout!, progressStep, tokens, out long overallIndex, out long overallTotal))
        {
            update.SecondaryMessage = $"Step {overallIndex} of {overallTotal}: {update.StepLabel}";
            // Worked example for the Contract layout with 3 contracts: the total is 3 + 3×4 + 8 =
            // 23. LoadingLocations for contract 2 has index 3 + 4 + 3 = 10, which shows as
            // round(43.48) = 43%.
            int overallPercent = (int) Math.Round((overallIndex / (double) overallTotal) * 100, MidpointRounding.AwayFromZero);
            update.Progress = Math.Clamp(overallPercent, 0, 100);
            update.IndicatorStyle = ProgressIndicatorStyle.ProgressBar;
            return update;
        }

        // Single-contract workflows (or any workflow without a defined multi-contract layout): keep existing behavior.
        int stepIndex = sequence.GetStepIndex(progressStep);
        // Here a repeated step key reuses whatever index GetStepIndex returns for it, so progress
        // can restart for each contract.
        update.SecondaryMessage = $"Step {stepIndex} of {totalSteps}: {update.StepLabel}";
        update.Progress = (int) Math.Round((stepIndex / (double) totalSteps) * 100, MidpointRounding.AwayFromZero);
        update.IndicatorStyle = ProgressIndicatorStyle.ProgressBar;

        return update;
    }

    /// <summary>
    /// Determines whether the given sequence is a known multi-contract workflow and returns the corresponding
    /// per-step progress layout (fixed step-level prefix/per-contract/suffix structure).
    /// </summary>
    private static bool TryGetMultiContractLayout(DataLoadProgressSequence sequence, out MultiContractLayout? layout)
    {
        // Matching is by reference, so only the shared static Sequence instances are recognised.
        // An equal but separately built sequence falls back to single-contract formatting.
        if (ReferenceEquals(sequence, DataLoadProgressSequenceContract.Sequence))
        {
            layout = ContractMultiContractLayout;
            return true;
        }

        if (ReferenceEquals(sequence, DataLoadProgressSequenceProductionCell.Sequence))
        {
            layout = ProductionCellMultiContractLayout;
            return true;
        }

        layout = null;
        return false;
    }

    private static bool TryGetMultiContractStepProgress(
        MultiContractLayout layout,
        DataLoadProgressStep progressStep,
        DataLoadProgressTokens tokens,
        out long overallIndex,
        out long overallTotal)
    {
        overallIndex = 0;
        overallTotal = 0;

        // With zero or one contract, false is returned and the plain sequence indexing is used.
        if (tokens.ContractCount <= 1)
        {
            return false;
        }

        // Multi-contract: the sequence is the per-contract step list repeated, so the absolute step index MUST come
        // from the derived `{NIndex}` / `{NCount}` values rather than step repetition.
        long contractCount = tokens.ContractCount;
        // Long arithmetic keeps a large contract count from overflowing int.
        overallTotal = layout.PrefixCount + (contractCount * layout.PerContractCount) + layout.SuffixCount;

        if (overallTotal <= 0)
        {
            return false;
        }

        // Lookup order is prefix, then per-contract, then suffix. CreateIndexMap rejects
        // duplicates only within one list. If a step were in two lists, the earlier list would
        // win.
        if (layout.PrefixStepToIndex.TryGetValue(progressStep, out int prefixIndex))
        {
            overallIndex = prefixIndex;
            return true;
        }

        if (layout.PerContractStepToIndex.TryGetValue(progressStep, out int withinContractIndex))
        {
            // ContractIndex is 1-based and must lie within 1..ContractCount, otherwise the
            // per-contract position cannot be computed.
            if (tokens.ContractIndex < 1 || tokens.ContractIndex > tokens.ContractCount)
            {
                // Per-contract step emitted outside a valid contract context. Fall back to legacy behavior
                // by reporting "unknown".
                return false;
            }

            overallIndex = layout.PrefixCount + ((tokens.ContractIndex - 1L) * layout.PerContractCount) + withinContractIndex;
            return true;
        }

        if (layout.SuffixStepToIndex.TryGetValue(progressStep, out int suffixIndex))
        {
            // Suffix steps always come after every contract, whatever ContractIndex says.
            overallIndex = layout.PrefixCount + (contractCount * layout.PerContractCount) + suffixIndex;
            return true;
        }

        // Step was not found in our explicit layout (mismatched call sites or renamed steps).
        return false;
    }

    /// <summary>
    /// Describes how to totalize a progress sequence for a multi-contract workflow.
    ///
    /// The worker emits "logical step" names repeatedly across:
    /// - a per-sequence prefix,
    /// - N repetitions of a per-contract step list, and
    /// - a per-sequence suffix.
    ///
    /// By defining fixed, explicit step lists, we can map each emitted step to its unique
    /// "totalized" index (stable and strictly increasing).
    /// </summary>
    private sealed class MultiContractLayout
    {
        /// <summary>
        /// Instances are built only through Create, so the counts always match the index maps.
        /// </summary>
        private MultiContractLayout(
            long prefixCount,
            long perContractCount,
            long suffixCount,
            IReadOnlyDictionary<DataLoadProgressStep, int> prefixStepToIndex,
            IReadOnlyDictionary<DataLoadProgressStep, int> perContractStepToIndex,
            IReadOnlyDictionary<DataLoadProgressStep, int> suffixStepToIndex)
        {
            PrefixCount = prefixCount;
            PerContractCount = perContractCount;
            SuffixCount = suffixCount;
            PrefixStepToIndex = prefixStepToIndex;
            PerContractStepToIndex = perContractStepToIndex;
            SuffixStepToIndex = suffixStepToIndex;
        }

        public long PrefixCount { get; }
        public long PerContractCount { get; }
        public long SuffixCount { get; }

        public IReadOnlyDictionary<DataLoadProgressStep, int> PrefixStepToIndex { get; }
        public IReadOnlyDictionary<DataLoadProgressStep, int> PerContractStepToIndex { get; }
        public IReadOnlyDictionary<DataLoadProgressStep, int> SuffixStepToIndex { get; }

        public static MultiContractLayout Create(
            IReadOnlyList<DataLoadProgressStep> prefix,
            IReadOnlyList<DataLoadProgressStep> perContract,
            IReadOnlyList<DataLoadProgressStep> suffix)
        {
            ArgumentNullException.ThrowIfNull(prefix);
            ArgumentNullException.ThrowIfNull(perContract);
            ArgumentNullException.ThrowIfNull(suffix);

            IReadOnlyDictionary<DataLoadProgressStep, int> prefixMap = CreateIndexMap(prefix);
            IReadOnlyDictionary<DataLoadProgressStep, int> perContractMap = CreateIndexMap(perContract);
            IReadOnlyDictionary<DataLoadProgressStep, int> suffixMap = CreateIndexMap(suffix);

            return new MultiContractLayout(prefix.Count, perContract.Count, suffix.Count, prefixMap, perContractMap, suffixMap);
        }

        /// <summary>
        /// Maps each step to its 1-based position, so the first step of a list gets index 1. A step
        /// that appears twice throws, because its position would be ambiguous.
        /// </summary>
        private static IReadOnlyDictionary<DataLoadProgressStep, int> CreateIndexMap(IReadOnlyList<DataLoadProgressStep> steps)
        {
            Dictionary<DataLoadProgressStep, int> map = new Dictionary<DataLoadProgressStep, int>(steps.Count);

            for (int i = 0; i < steps.Count; i++)
            {
                DataLoadProgressStep step = steps[i];

                if (!map.TryAdd(step, i + 1))
                {
                    throw new InvalidOperationException($"Progress step '{step}' appears more than once in the multi-contract layout.");
                }
            }

            return map;
        }
    }
}

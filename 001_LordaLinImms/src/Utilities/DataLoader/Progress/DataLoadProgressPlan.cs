using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities.DataLoader.Progress;

/// <summary>
/// Declarative progress plan for a specific data load operation.
///
/// NOTE:
/// A progress sequence is a sequence of *logical step keys* (for UI purposes) and NOT a strictly-increasing
/// function over the actual execution path.
///
/// Important: steps repeat intentionally (e.g., multi-contract ALL-load runs the per-contract workflow
/// for each contract in the list). Formatters MUST treat each *occurrence* of a logical step as a unique UI event
/// because time continues even when the same step key repeats.
///
/// The data layer owns "what work we are about to do"
/// (a sequence of steps like "evaluating changes", "loading drawings", etc.). The UI layer owns "how to
/// display that work" (labels, indicator style, token substitution).
///
/// A plan combines both:
/// - <see cref="Sequence"/>: the logical steps that will be processed (in order).
/// - <see cref="Formatter"/>: the strategy used to render each step as a <see cref="ProgressUpdate"/>.
///
/// This lets the executor/loader emit step updates without duplicating sequence math
/// or token replacement logic.
/// </summary>
public sealed record DataLoadProgressPlan(DataLoadProgressSequence Sequence, IDataLoadProgressFormatter Formatter);

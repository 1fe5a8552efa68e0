/*
 * Picks view models from the presenter's store by presentation tag, then reads their back stacks
 * and the request parameters stored in them. Lookups prefer eligible view models (not disposed,
 * not marked for release, not destroyed), ranking those in Preparing, Prepared or Resuming first
 * and then by highest Metadata.Id. The recoverable variants append, after all eligible candidates,
 * those that are marked for release but not yet disposed or destroyed, so such a stack can still
 * supply parameters. When nothing matches, lookups return an empty stack, default or false.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.ViewModels;

using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Views;

public static class ViewPresenterExtensions
{
    private static readonly ILogger Logger = Logging.GetLogger(typeof(ViewPresenterExtensions));

    public static IEnumerable<IViewModel> FindViewModelsByTag(this IViewPresenter presenter, string tag)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        // Without this check a null tag would match every view model whose Presentation or Tag is
        // null; the filter is lazy, so the store is read when enumerated.
        return string.IsNullOrEmpty(tag) is var isEmptyTag && isEmptyTag
            ? []
            : presenter.ViewModelStore.Where(it => it.Metadata.Presentation?.Tag == tag);
    }

    public static async Task<bool> CloseViewModelByTagAsync(this IViewPresenter presenter, string tag,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        var viewModel = presenter.FindPreferredViewModelByTag(tag);
        if (viewModel is not null)
        {
            return await presenter.Execute<bool>(new CloseViewRequest(viewModel), ct);
        }

        // False when no eligible view model carries the tag.
        return false;
    }

    public static IImmutableStack<ViewModelBackStackEntry> FindBackStackByTag(this IViewPresenter presenter,
        string tag)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        var taggedViewModel = presenter.FindPreferredViewModelByTag<IViewModelWithBackStack>(tag);

        // All fields log as null when no view model is found.
        Logger.LogInformation(
            "Tagged back stack selection. Tag: {Tag}, ViewModelType: {ViewModelType}, MetadataId: {MetadataId}, ViewState: {ViewState}, MarkedForRelease: {MarkedForRelease}",
            tag,
            taggedViewModel?.GetType().FullName,
            taggedViewModel?.Metadata.Id,
            taggedViewModel?.Metadata.ViewState,
            taggedViewModel?.Metadata.MarkedForRelease);

        return taggedViewModel?.ToBackStack() ?? ImmutableStack<ViewModelBackStackEntry>.Empty;
    }

    public static bool FindBackStackHeadParameterByTag<TParameter>(this IViewPresenter presenter, string tag,
        out TParameter? parameter)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        var backStack = presenter.FindBackStackByTag(tag);
        // Only the top entry is checked; a matching parameter deeper in the stack yields false.
        if (!backStack.IsEmpty && backStack.Peek().Request.Parameter is TParameter typedParameter)
        {
            parameter = typedParameter;
            return true;
        }

        parameter = default;
        return false;
    }

    public static bool FindRecoverableBackStackHeadParameterByTag<TParameter>(this IViewPresenter presenter,
        string tag,
        out TParameter? parameter)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        // Takes the first candidate stack whose top entry holds a TParameter, skipping eligible
        // stacks with other heads; the check below repeats because an empty stack comes back when
        // none matches.
        var backStack = presenter.FindRecoverableBackStackByTag(tag, static stack =>
            !stack.IsEmpty && stack.Peek().Request.Parameter is TParameter);

        if (!backStack.IsEmpty && backStack.Peek().Request.Parameter is TParameter typedParameter)
        {
            parameter = typedParameter;
            return true;
        }

        parameter = default;
        return false;
    }

    public static bool FindRecoverableBackStackParameterByTag<TParameter>(this IViewPresenter presenter, string tag,
        out TParameter? parameter)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        // Chooses the first candidate stack holding such a parameter anywhere; the loop then walks
        // it from the top, so the entry nearest the head wins.
        var backStack = presenter.FindRecoverableBackStackByTag(tag, static stack =>
            stack.Any(it => it.Request.Parameter is TParameter));
        foreach (var entry in backStack)
        {
            if (entry.Request.Parameter is TParameter typedParameter)
            {
                parameter = typedParameter;
                return true;
            }
        }

        parameter = default;
        return false;
    }

    public static TParameter? FindBackStackParameterByTag<TParameter>(this IViewPresenter presenter, string tag)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        // Scans only the preferred view model's stack, from top to bottom, without falling back to
        // recoverable ones.
        foreach (var entry in presenter.FindBackStackByTag(tag))
        {
            if (entry.Request.Parameter is TParameter parameter)
            {
                return parameter;
            }
        }

        return default;
    }

    public static IImmutableStack<ViewModelBackStackEntry> FindRecoverableBackStackByTag(
        this IViewPresenter presenter,
        string tag)
    {
        ArgumentNullException.ThrowIfNull(presenter);

        // FirstOrDefault yields null when there are no candidates, replaced by the empty stack.
        return FindRecoverableTaggedBackStacksByTag(presenter, tag).FirstOrDefault() ??
               ImmutableStack<ViewModelBackStackEntry>.Empty;
    }

    public static IImmutableStack<ViewModelBackStackEntry> FindRecoverableBackStackByTag(
        this IViewPresenter presenter,
        string tag,
        Func<IImmutableStack<ViewModelBackStackEntry>, bool> match)
    {
        ArgumentNullException.ThrowIfNull(presenter);
        ArgumentNullException.ThrowIfNull(match);

        return FindRecoverableTaggedBackStacksByTag(presenter, tag).FirstOrDefault(match) ??
               ImmutableStack<ViewModelBackStackEntry>.Empty;
    }

    private static IViewModel? FindPreferredViewModelByTag(this IViewPresenter presenter,
        string tag)
    {
        return presenter.FindPreferredViewModelByTag<IViewModel>(tag);
    }

    public static TViewModel? FindPreferredViewModelByTag<TViewModel>(this IViewPresenter presenter, string tag)
        where TViewModel : class
    {
        // Example: eligible tagged models with Id 3 in Prepared and Id 7 in another state give 3;
        // if neither is active, 7 wins. The type filter runs after eligibility, so a newer model
        // of another type is passed over.
        return presenter.FindViewModelsByTag(tag)
               .Where(IsEligibleTaggedViewModel)
               .Where(it => it is TViewModel)
               .OrderByDescending(IsActiveTaggedViewModel)
               .ThenByDescending(it => it.Metadata.Id)
               .FirstOrDefault() as TViewModel;
    }

    private static IEnumerable<IImmutableStack<ViewModelBackStackEntry>> FindRecoverableTaggedBackStacksByTag(
        IViewPresenter presenter, string tag)
    {
        var taggedViewModels = presenter
                               .FindViewModelsByTag(tag)
                               .OfType<IViewModelWithBackStack>()
                               .ToArray();

        // Eligible models come first, then recoverable ones that are not eligible, each group
        // ordered active-first and by descending Id; ToBackStack runs lazily as callers consume
        // stacks.
        return taggedViewModels
               .Where(IsEligibleTaggedViewModel)
               .OrderByDescending(IsActiveTaggedViewModel)
               .ThenByDescending(it => it.Metadata.Id)
               .Concat(taggedViewModels
                       .Where(static it => !IsEligibleTaggedViewModel(it) && IsRecoverableTaggedViewModel(it))
                       .OrderByDescending(IsActiveTaggedViewModel)
                       .ThenByDescending(it => it.Metadata.Id))
               .Select(it => it.ToBackStack());
    }

    private static bool IsEligibleTaggedViewModel(IViewModel viewModel)
    {
        var metadata = viewModel?.Metadata;
        // A null view model or null metadata fails the pattern, so it is never eligible.
        return metadata is
               {
                   Disposed: false,
                   MarkedForRelease: false,
                   ViewState: not ViewState.Destroyed
               };
    }

    private static bool IsRecoverableTaggedViewModel(IViewModel viewModel)
    {
        var metadata = viewModel?.Metadata;
        // Eligibility without the MarkedForRelease check.
        return metadata is { Disposed: false, ViewState: not ViewState.Destroyed };
    }

    private static bool IsActiveTaggedViewModel(IViewModel viewModel)
    {
        // A null view model counts as inactive.
        return viewModel?.Metadata.ViewState is ViewState.Preparing or ViewState.Prepared or ViewState.Resuming;
    }
}

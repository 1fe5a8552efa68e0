/*
 * Checks the shared fields of an update form with FluentValidation and reports failures as "value
 * is not set" or "cannot be in the past" messages. The constructor always adds the contract,
 * category and priority checks, then adds the other checks only under flags on the model, each in
 * its own private method. The attachment checks are added last by passing this validator and the
 * database context to UpdateModelAttachmentRules.
 */
using System;
using System.Linq.Expressions;
using FluentValidation;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators;

public class BaseUpdateModelValidator<TModel> : AbstractValidator<TModel> where TModel : BaseUpdateModel
{
    /// <summary>
    /// Protected, so only a derived validator can build it; a null context throws before any rule
    /// is registered.
    /// </summary>
    protected BaseUpdateModelValidator(DbContext dc)
    {
        ArgumentNullException.ThrowIfNull(dc);

        RuleFor(model => model.Contract)
            .NotNull()
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        RuleFor(model => model.Category)
            .NotNull()
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        RuleFor(model => model.Priority)
            .NotNull()
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        // Description is required only for a plain update: no transition chosen and IsModified
        // false.
        When(model => model.Transition == null && model.IsUpdate && !model.IsModified, AddDescriptionIsRequiredRules);

        When(
            model => model.Transition != null && model.IsStateReasonRequired,
            AddStateReasonIsRequiredRule);

        When(
            model => model.IsExpectedReleaseDateRequired,
            AddExpectedReleaseDateIsRequiredRule);

        // Runs only when a date is present, so a null date never reaches the past-date check; the
        // date is compared with local DateTime.Now at validation time.
        When(
            model => model.Transition != null && model.ExpectedReleaseDate.HasValue,
            AddExpectedReleaseDateInFutureRule);

        UpdateModelAttachmentRules.AddAttachmentRules(this, dc);
    }

    private void AddDescriptionIsRequiredRules()
    {
        RuleFor(model => model.Description)
            .Must(description => !string.IsNullOrEmpty(description))
            .WithName(model => model.DescriptionHint.TrimEnd(' ', '*'))
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
    }

    private void AddStateReasonIsRequiredRule()
    {
        RuleFor(model => model.StateReason)
            .NotNull()
            .WithName(AppResources.Reason)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
    }

    private void AddExpectedReleaseDateIsRequiredRule()
    {
        RuleFor(model => model.ExpectedReleaseDate)
            .NotNull()
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);
    }

    private void AddExpectedReleaseDateInFutureRule()
    {
        RuleFor(model => model.ExpectedReleaseDate)
            .Must(expectedReleaseDate => expectedReleaseDate >= DateTime.Now)
            .WithMessage(AppResources.PropertyNameDashCannotBeInThePast);
    }
}

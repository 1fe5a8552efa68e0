/*
 * Validates an activity update model against three rules. At least one assignee is required. When
 * both dates are set and other activities are supplied, the model is rejected if any enabled other
 * activity shares an assignee and overlaps it in time, and the error text lists each such overlap
 * on its own line. For an existing activity, editing is refused when its related update does not
 * allow the current user to edit it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models.Validators;

public class ActivityUpdateModelValidator : BaseActivityActionModelValidator<ActivityUpdateModel> {
    public ActivityUpdateModelValidator(DbContext dc, User currentUser,  IReadOnlyCollection<ActivityUpdateModel> otherActivities) : base(dc) {
        // The property name in the message depends on IsCreate: the plural form is used when
        // creating and the singular form when updating.
        RuleFor(model => model.Assignees.Items).NotEmpty()
            .WithName(it => it.IsCreate ? AppResources.Assignees : AppResources.Assignee)
            .OverridePropertyName(nameof(ActivityUpdateModel.Assignees))
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        // The whole overlap rule is skipped unless both dates are set and the other-activities
        // collection is non-null and non-empty.
        When (model => model.StartDate.HasValue && model.EndDate.HasValue && otherActivities is not null && otherActivities.Any(), () => {
            RuleFor(model => model)
            .Must((model, _, context) => {
                var overlappingActivityMessages = GetOverlappingActivitiesMessage(model.StartDate, model.EndDate, model.GetAssigneeIdsList(), otherActivities);
                if (string.IsNullOrWhiteSpace(overlappingActivityMessages)) {
                    return true;
                }
                // The joined overlap lines fill the "{errorText}" placeholder, so the message
                // shown is exactly that list.
                context.MessageFormatter.AppendArgument("errorText", overlappingActivityMessages);
                return false;
            })
            .WithName("ActivityOverlap")
            .OverridePropertyName(nameof(ActivityUpdateModel.Assignees))
            .WithMessage("{errorText}");
        });

        // This passes when creating, when there is no related update, or when that update lets
        // currentUser edit it; otherwise the error is reported under "Contract".
        RuleFor(model => model).Must(model => model.IsCreate || model.RelatedUpdate is null || model.RelatedUpdate.CanEdit(currentUser))
            .WithName(_ => AppResources.Contract)
            .OverridePropertyName("Contract")
            .WithMessage(AppResources.PropertyNameDashActivityEditingIsNotAllowed);
    }

    private string? GetOverlappingActivitiesMessage(DateTime? startDate, DateTime? endDate, IReadOnlyCollection<long> assigneeIds, IEnumerable<ActivityUpdateModel> otherActivities) {
        if (!startDate.HasValue || !endDate.HasValue) {
            return null;
        }
        // The overlap test is strict on both ends. With this activity at 10:00–12:00, another at
        // 12:00–13:00 does not overlap because 12:00 < 12:00 is false, while one at 11:00–13:00
        // does. Disabled activities, activities with no shared assignee and activities missing a
        // date are ignored.
        var overlappingActivities = otherActivities
            .Where(it =>
                (!it.Disabled) &&
                it.Assignees.Items.Select(user => user.Id).Intersect(assigneeIds).Any() &&
                it.StartDate.HasValue && it.StartDate.Value < endDate &&
                it.EndDate.HasValue && it.EndDate.Value > startDate
            )
            .ToList();
        if (overlappingActivities.Count == 0) {
            return null;
        }
        LogOverlappingActivities(startDate.Value, endDate.Value, overlappingActivities.Select(it => (it.StartDate, it.EndDate)));
        var overlappingActivitiesNames = overlappingActivities.Select(GetNameForOverlappingActivity).ToList();
        return string.Join("\n", overlappingActivitiesNames);
    }

    private static string? GetNameForOverlappingActivity(ActivityUpdateModel model) {
        if (!model.StartDate.HasValue || !model.EndDate.HasValue) {
            return null;
        }
        // Formats as two-digit month/day/year with 24-hour hours and minutes.
        var startDateString = model.StartDate!.Value.ToString("MM/dd/yy HH:mm");
        var endDateString = model.EndDate!.Value.ToString("MM/dd/yy HH:mm");
        return string.Format(AppResources.ActivityOverlapsWithOtherActivityBetween, startDateString, endDateString);
    }
}

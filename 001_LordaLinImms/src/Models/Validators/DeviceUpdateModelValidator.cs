/*
 * Validates a device update: a non-blank dependency message becomes an error, a backdated
 * effective time is checked against the device's last recorded update and the current time, custom
 * fields go through the shared field validator, and UpdateModelAttachmentRules adds the attachment
 * rules. The effective-time check queries the database asynchronously and passes its error text
 * back through the model, so this validator needs to be run with ValidateAsync.
 */
using System;
using System.Linq;
using FluentValidation;
using FluentValidation.Validators;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Models.Validators
{
    public class DeviceUpdateModelValidator : AbstractValidator<DeviceUpdateModel>
    {
        public DeviceUpdateModelValidator(DbContext dc)
        {
            ArgumentNullException.ThrowIfNull(dc);

            this.RuleFor(model => model.TransitionStatusDependencyMessage).Null().When(model => !string.IsNullOrWhiteSpace(model.TransitionStatusDependencyMessage)).WithMessage(model => model.TransitionStatusDependencyMessage);

            this.When
            (
                model => model.IsBackdatingEnabled && model.EffectiveTime.HasValue,
                () =>
                {
                    // The predicate stores the specific failure text in EffectiveTimeError, and
                    // WithMessage reads it after the predicate has run; the error is reported
                    // under EffectiveTime.
                    this.RuleFor(model => model)
                        .MustAsync(async (model, ct) =>
                        {
                            if (!model.EffectiveTime.HasValue)
                                throw new InvalidOperationException("EffectiveTime");

                            var effectiveTime = model.EffectiveTime.GetValueOrDefault();
                            var lastSynchronizationTime =
                                await dc.GetLastDeviceUpdateEffectiveTimeAsync(model.DeviceId, ct);

                            // A time earlier than the last update's effective time fails, and the
                            // message appends that last time in MM/dd/yy HH:mm form; when there is
                            // no earlier update, only the future check applies.
                            if (lastSynchronizationTime is not null && effectiveTime < lastSynchronizationTime.Value)
                            {
                                var dateLabel = lastSynchronizationTime.Value.ToString("MM/dd/yy HH:mm");

                                model.EffectiveTimeError =
                                    AppResources.EffectiveTimeAfterLastUpdateEffectiveTime +
                                    $" ({dateLabel})";
                                return false;
                            }

                            // A time equal to now passes; only a time later than local now fails.
                            if (DateTime.Now < effectiveTime)
                            {
                                model.EffectiveTimeError = AppResources.EffectiveTimeCannotBeInTheFuture;
                                return false;
                            }

                            return true;
                        })
                        .OverridePropertyName("EffectiveTime")
                        .WithName(AppResources.EffectiveTime)
                        .WithMessage(model => model.EffectiveTimeError);
                }
            );

            this.When
            (
                model => model.CustomFieldsModel is not null,
                () =>
                {
                    this.RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value))
                        .SetValidator(new CustomFieldValidator(dc))
                        .WithName(AppResources.CustomFields);
                }
            );

            // Include attachments rules
            UpdateModelAttachmentRules.AddAttachmentRules(this, dc);
        }
    }
}

/*
 * Holds an immutable copy of a service request's standard field values, so callers can ask which
 * fields hold data and derive altered copies. GetNonEmptyFields maps each populated property to
 * its SRField. Clone copies every value and lets the caller replace the assignees and the
 * estimated cost.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;

using JetBrains.Annotations;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public sealed class SRStandardFieldValuesSnapshot
{
    /// <summary>
    /// Returns a new empty snapshot on each access rather than one reused instance.
    /// </summary>
    public static SRStandardFieldValuesSnapshot Default => new();

    public ImmutableArray<User> AssignedUsers { get; init; } = [];
    public DateTime? DueDate { get; init; }
    public string? CaseDescription { get; init; }
    public ImmutableArray<BaseUpdateModel.DeviceModel> DeviceModels { get; init; } = [];
    public Location? Location { get; init; }
    public ImmutableArray<Symptom> Symptoms { get; init; } = [];
    public ProblemCause? Cause { get; init; }
    public Resolution? Resolution { get; init; }
    public JobNumber? JobNumber { get; init; }
    public Price? EstimatedCost { get; init; }

    public ISet<SRField> GetNonEmptyFields()
    {
        // A set, so a field reported both at the top level and by a device model, or by several
        // device models, appears once.
        var result = new HashSet<SRField>();

        if (AssignedUsers.Length > 0)
        {
            result.Add(SRField.Assignee);
        }

        if (DueDate != null)
        {
            result.Add(SRField.DueDate);
        }

        // Only null counts as empty here, so an empty description string still marks Description.
        if (CaseDescription != null)
        {
            result.Add(SRField.Description);
        }

        if (DeviceModels.Length > 0)
        {
            result.Add(SRField.Device);

            // Per-device symptoms, cause, resolution and resolve-before also mark their fields;
            // ResolveBefore is reported only from device models.
            foreach (var deviceModel in DeviceModels)
            {
                if (deviceModel.Symptoms is { Count: > 0 })
                {
                    result.Add(SRField.Symptom);
                }

                if (deviceModel.Cause != null)
                {
                    result.Add(SRField.ProblemCause);
                }

                if (deviceModel.Resolution != null)
                {
                    result.Add(SRField.Resolution);
                }

                if (deviceModel.ResolveBefore != null)
                {
                    result.Add(SRField.ResolveBefore);
                }
            }
        }

        if (Location != null)
        {
            result.Add(SRField.Location);
        }

        if (Symptoms.Length > 0)
        {
            result.Add(SRField.Symptom);
        }

        if (Cause != null)
        {
            result.Add(SRField.ProblemCause);
        }

        if (Resolution != null)
        {
            result.Add(SRField.Resolution);
        }

        if (JobNumber != null)
        {
            result.Add(SRField.JobNumber);
        }

        if (EstimatedCost != null)
        {
            result.Add(SRField.Estimate);
        }

        return result;
    }

    /// <summary>
    /// Null arguments keep the current values, so a clone cannot clear the assignees or the
    /// estimate. The new assignee array follows the set's enumeration order and is wrapped as an
    /// ImmutableArray without a further copy.
    /// </summary>
    public SRStandardFieldValuesSnapshot Clone(
        HashSet<User>? assignedUsers = null,
        Price? estimatedCost = null)
    {
        return new SRStandardFieldValuesSnapshot
        {
            AssignedUsers = assignedUsers != null ? ImmutableCollectionsMarshal.AsImmutableArray(assignedUsers.ToArray()) : AssignedUsers,
            DueDate = DueDate,
            CaseDescription = CaseDescription,
            DeviceModels = DeviceModels,
            Location = Location,
            Symptoms = Symptoms,
            Cause = Cause,
            Resolution = Resolution,
            JobNumber = JobNumber,
            EstimatedCost = estimatedCost ?? EstimatedCost,
        };
    }
}

/*
 * Saves one device row of the case form and later turns it back into a DeviceModel, in one of two
 * ways. ToDeviceModel builds a new model purely from the saved values. RestoreToDeviceModel writes
 * only the case-specific data onto an existing model. That data is symptoms, issue times,
 * resolve-before state, cause, resolution and the disabled flag. In that path the model's own id,
 * name, type, location and status stay as they are.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateDeviceAutoSave
{
    public long Id { get; set; }

    public string? Name { get; set; }

    public string? Type { get; set; }

    public string? Location { get; set; }

    public string? Status { get; set; }

    public int StatusColor { get; set; }

    public Symptom[]? Symptoms { get; set; }

    public DateTime? IssueOccurred { get; set; }

    public DateTime? IssueRestored { get; set; }

    public CaseCreateDeviceStateAutoSave? ResolveBefore { get; set; }

    public CaseCreateProblemCauseAutoSave? Cause { get; set; }

    public CaseCreateResolutionAutoSave? Resolution { get; set; }

    public bool Disabled { get; set; }

    private CaseCreateDeviceAutoSave()
    {
    }

    public CaseCreateDeviceAutoSave(BaseUpdateModel.DeviceModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        Id = model.Id;
        Name = model.Name;
        Type = model.Type;
        Location = model.Location;
        Status = model.Status;
        StatusColor = model.StatusColor;
        // Stays null when the model has no symptoms; both conversion methods below turn a null
        // array into an empty collection.
        Symptoms = model.Symptoms?.ToArray();
        IssueOccurred = model.IssueOccurred;
        IssueRestored = model.IssueRestored;
        ResolveBefore = model.ResolveBefore is { } ? new CaseCreateDeviceStateAutoSave(model.ResolveBefore) : null;
        Cause = model.Cause is { } ? new CaseCreateProblemCauseAutoSave(model.Cause) : null;
        Resolution = model.Resolution is { } ? new CaseCreateResolutionAutoSave(model.Resolution) : null;
        Disabled = model.Disabled;
    }

    /// <summary>
    /// The model is constructed with a null argument, and every field, including display data,
    /// comes from the snapshot; null nested snapshots stay null on the result.
    /// </summary>
    public BaseUpdateModel.DeviceModel ToDeviceModel()
    {
        return new BaseUpdateModel.DeviceModel(null)
        {
            Id = Id,
            Name = Name,
            Type = Type,
            Location = Location,
            Status = Status,
            StatusColor = StatusColor,
            Symptoms = Symptoms ?? [],
            IssueOccurred = IssueOccurred,
            IssueRestored = IssueRestored,
            ResolveBefore = ResolveBefore?.ToDeviceState(),
            Cause = Cause?.ToProblemCause(),
            Resolution = Resolution?.ToResolution(),
            Disabled = Disabled
        };
    }

    /// <summary>
    /// Mutates and returns the same instance and throws when it is null. ResolveBefore is looked up
    /// in model.ResolveBeforeStates, so a matching state yields one of the model's own candidate
    /// objects instead of a separate copy.
    /// </summary>
    public BaseUpdateModel.DeviceModel RestoreToDeviceModel(BaseUpdateModel.DeviceModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        model.Symptoms = Symptoms ?? [];
        model.IssueOccurred = IssueOccurred;
        model.IssueRestored = IssueRestored;
        model.ResolveBefore = ResolveBefore?.ToDeviceState(model.ResolveBeforeStates);
        model.Cause = Cause?.ToProblemCause();
        model.Resolution = Resolution?.ToResolution();
        model.Disabled = Disabled;

        return model;
    }
}

/*
 * Turns a case edit form model into a plain snapshot that can be stored and read back later.
 * Simple values are copied as they are. Each related entity is wrapped in its own auto-save type
 * that keeps only its ids and display values. Optional references stay null when the model's are
 * null. The user, person, symptom, device and file lists always become arrays. Custom field values
 * from every group are merged into one dictionary.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public class CaseCreateAutoSave : BaseAutoSave
{
    public string? Name { get; set; }

    public string? CaseDescription { get; set; }

    public string? ExternalNumber { get; set; }

    public CaseCreatePriorityAutoSave? Priority { get; set; }

    public DateTime? ReportedDate { get; set; }

    public DateTime? DueDate { get; set; }

    public bool IsLocalTimeZone { get; set; }

    public CaseCreateLocationAutoSave? Location { get; set; }

    public CaseCreateJobNumberAutoSave? JobNumber { get; set; }

    public CaseCreateServiceBudgetAutoSave? Budget { get; set; }

    public decimal? EstimatedCostAmount { get; set; }

    public InternationalCurrency? EstimatedCostCurrency { get; set; }

    public bool IsMultipleCases { get; set; }

    public CaseCreateDrawingPinAutoSave? DrawingPin { get; set; }

    public CaseCreateUserAutoSave[]? AssignedUsers { get; set; }

    public CaseCreatePersonAutoSave[]? NotifiedPersons { get; set; }

    public Symptom[]? Symptoms { get; set; }

    public CaseCreateDeviceAutoSave[]? DeviceModels { get; set; }

    public CaseCreateProblemCauseAutoSave? Cause { get; set; }

    public CaseCreateResolutionAutoSave? Resolution { get; set; }

    public FeedbackFileAutoSave[]? Files { get; set; }

    public IDictionary<string, CustomFieldValue[]>? CustomFieldsValuesMap { get; set; }

    /// <summary>
    /// Leaves every property at its default value; it can only be called from inside this class or
    /// through reflection.
    /// </summary>
    private CaseCreateAutoSave()
    {
    }

    /// <summary>
    /// Throws ArgumentNullException when model is null; every nested wrapper likewise rejects null,
    /// which is why each optional reference is checked before it is wrapped.
    /// </summary>
    public CaseCreateAutoSave(CaseUpdateModel model)
    {
        ArgumentNullException.ThrowIfNull(model);

        Name = model.Name;
        CaseDescription = model.CaseDescription;
        ExternalNumber = model.ExternalNumber;

        Priority = model.Priority is { } ? new CaseCreatePriorityAutoSave(model.Priority) : null;

        ReportedDate = model.ReportedDate;
        DueDate = model.DueDate;
        IsLocalTimeZone = model.IsLocalTimeZone;

        Location = model.Location is { } ? new CaseCreateLocationAutoSave(model.Location) : null;
        JobNumber = model.JobNumber is { } ? new CaseCreateJobNumberAutoSave(model.JobNumber) : null;
        Budget = model.Budget is { } ? new CaseCreateServiceBudgetAutoSave(model.Budget) : null;

        EstimatedCostAmount = model.EstimatedCostAmount;
        EstimatedCostCurrency = model.EstimatedCostCurrency;

        IsMultipleCases = model.IsMultipleCases;

        DrawingPin = model.DrawingPinModel is { }
            ? new CaseCreateDrawingPinAutoSave(model.DrawingPinModel)
            : null;

        // The four Items collections are read without null checks, so they must exist on the
        // model; an empty collection gives an empty array, not null.
        AssignedUsers = model.AssignedUsers.Items.Select(it => new CaseCreateUserAutoSave(it)).ToArray();
        NotifiedPersons = model.NotifiedPersons.Items.Select(it => new CaseCreatePersonAutoSave(it)).ToArray();
        // Symptoms are copied into a new array as they are, without the auto-save wrapper the
        // other lists use.
        Symptoms = model.Symptoms.Items.ToArray();
        DeviceModels = model.DeviceModels.Items.Select(it => new CaseCreateDeviceAutoSave(it)).ToArray();

        Cause = model.Cause is { } ? new CaseCreateProblemCauseAutoSave(model.Cause) : null;
        Resolution = model.Resolution is { } ? new CaseCreateResolutionAutoSave(model.Resolution) : null;

        Files = model.Files
            .Select(it => new FeedbackFileAutoSave(it))
            .ToArray();

        // Stays null when CustomFieldsModel is null; otherwise fields from all groups are
        // flattened, and ToDictionary throws ArgumentException if two fields produce the same key.
        CustomFieldsValuesMap = model.CustomFieldsModel?.GroupTypeMap.Values
            .SelectMany(it => it)
            .ToDictionary(CaseCreateCustomFieldKey, it => it.Values.ToArray());
    }

    /// <summary>
    /// Uses the attribute's Uuid when it is non-empty and otherwise falls back to its numeric Id as
    /// a string; for example, an empty Uuid with Id 42 gives the key "42".
    /// </summary>
    private static string CaseCreateCustomFieldKey(CustomField customField)
    {
        var attribute = customField.TypeAttributeModel.Attribute;
        if (string.IsNullOrEmpty(attribute.Uuid))
        {
            return attribute.Id.ToString();
        }
        else
        {
            return attribute.Uuid;
        }
    }
}

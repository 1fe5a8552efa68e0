/*
 * A case-list row that adds a formatted creation date and a short symptom summary to the base case
 * model.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class RecentCaseListModel : BaseCaseListModel
{
    private readonly string? symptomsString;

    public string? CreatedDate { get; }

    public RecentCaseListModel(SR @case, bool isOpen, InstanceSetting? instanceSetting = null)
        : base(@case, isOpen, instanceSetting)
    {
        CreatedDate = @case.Created?.ToString("MM/dd/yy hh:mm tt") ?? AppResources.NotSet;

        var symptoms = @case.GetSymptoms().ToArray();

        if (symptoms.Length > 0)
        {
            symptomsString = symptoms.First().Name;
        }

        // With three symptoms the text becomes the first symptom's name plus " + (2)"; with no
        // symptoms it stays null.
        if (symptoms.Length > 1)
        {
            symptomsString += $" + ({symptoms.Length - 1})";
        }
    }

    /// <summary>
    /// The property is null whenever the symptom field is not visible.
    /// </summary>
    public string? SymptomsString => FieldBehaviorModel.IsVisibleBehavior(SRField.Symptom) ? symptomsString : null;
}

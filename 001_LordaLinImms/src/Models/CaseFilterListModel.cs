/*
 * Holds the status and symptom choices of the case filter, saves them to the user session store
 * and restores them, and builds a readable filter name from them. Save and Restore must use the
 * same three keys. SetFilterName looks up the selected names in CaseStatuses and CaseSymptoms, so
 * those lists need to be filled before it is called.
 */
namespace LordaLin.Imms.Models;

#region

using System.Collections.Generic;
using System.Text;
using ReactiveUI.SourceGenerators;

#endregion

/// <summary> This model object represents a list of service request filters applied from the main view. </summary>
public partial class CaseFilterListModel : BaseShouldReloadModel
{
    public HashSet<long> SelectedSymptomIds { get; private set; } = [];

    [Reactive] private long selectedStatusId;

    [Reactive] private bool toggleSelectedSymptomsChanged;

    [Reactive] private IReadOnlyCollection<CaseStatusModel> caseStatuses = ArraySegment<CaseStatusModel>.Empty;

    [Reactive] private IReadOnlyCollection<CaseSymptomModel> caseSymptoms = ArraySegment<CaseSymptomModel>.Empty;

    [Reactive] private string name;

    public void Save(IHasUserSession hasUserSession)
    {
        if (hasUserSession is null) throw new ArgumentNullException(nameof(hasUserSession));

        hasUserSession.UserSession.Store.Set("SelectedCaseFilterStateId", SelectedStatusId);
        hasUserSession.UserSession.Store.Set("SelectedCaseFilterSymptomIds", SelectedSymptomIds);
        hasUserSession.UserSession.Store.Set("SelectedCaseFilterName", Name);
    }

    public void Restore(IHasUserSession hasUserSession)
    {
        if (hasUserSession is null) throw new ArgumentNullException(nameof(hasUserSession));

        SelectedStatusId = hasUserSession.UserSession.Store.Get<long>("SelectedCaseFilterStateId");
        // A missing stored set becomes an empty one, so SetFilterName and other callers can read
        // Count without a null check.
        SelectedSymptomIds = hasUserSession.UserSession.Store.Get<HashSet<long>>("SelectedCaseFilterSymptomIds") ?? [];
        Name = hasUserSession.UserSession.Store.Get<string>("SelectedCaseFilterName");
    }

    public void SetFilterName()
    {
        var sb = new StringBuilder();

        var selectedStatus = CaseStatuses.FirstOrDefault(it => it.Id == SelectedStatusId);

        if (selectedStatus is not null && !string.IsNullOrWhiteSpace(selectedStatus.Name))
        {
            sb.Append(selectedStatus.Name);
            // The separator is added only when symptoms follow, but if a single selected symptom
            // is not found in CaseSymptoms the name ends with " - ".
            if (SelectedSymptomIds.Count > 0) sb.Append(" - ");
        }

        if (SelectedSymptomIds.Count == 1)
        {
            var selectedSymptomId = SelectedSymptomIds.First();
            var selectedSymptom = CaseSymptoms.FirstOrDefault(it => it.Id == selectedSymptomId);

            if (selectedSymptom is not null && !string.IsNullOrWhiteSpace(selectedSymptom.Name))
                sb.Append(selectedSymptom.Name);
        }
        else if (SelectedSymptomIds.Count > 1)
        {
            // With status "Open" and three symptoms, the name becomes "Open - 3 " followed by the
            // IssueTypes resource text.
            sb.Append($"{SelectedSymptomIds.Count} {AppResources.IssueTypes}");
        }

        var name = sb.ToString();

        // With no resolvable status and no symptoms the builder is empty, so the name falls back
        // to the CaseFilter resource.
        Name = string.IsNullOrWhiteSpace(name) ? AppResources.CaseFilter : name;
    }

    #region Nested Type: CaseStatusModel

    public sealed class CaseStatusModel : BaseFilterStateModel;

    #endregion

    #region Nested Type: CaseSymptomModel

    public sealed class CaseSymptomModel : BaseFilterStateModel;

    #endregion
}

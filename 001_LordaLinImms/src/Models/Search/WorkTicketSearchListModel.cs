/*
 * Describes a work ticket as a search result: its name is the exact-match key, and the summary,
 * device, update comment, case name, number and job number and PM task device name serve as
 * secondary match fields and a labeled summary line.
 */
namespace LordaLin.Imms.Models.Search;

public class WorkTicketSearchListModel : BaseSearchListModel
{
    public string Summary { get; set; }
    public string DeviceName { get; set; }
    public string CaseName { get; set; }
    public string CaseNumber { get; set; }
    /// <summary>
    /// From <see cref="LordaLin.Imms.Data.Entities.Sr.JobNumbers"/>; empty when no case job number row exists.
    /// </summary>
    public string CaseJobNumber { get; set; }
    public string PmTaskDeviceName { get; set; }
    
    public override string Match
    {
        get
        {
            var match = new List<string>();
            if (!string.IsNullOrWhiteSpace(this.Summary))
            {
                // Only Summary is trimmed; the other parts keep their text as given, and several
                // carry a trailing space that adds to the single-space separator.
                match.Add(AppResources.Summary + ": " + Summary.Trim() + " ");
            }

            if (!string.IsNullOrWhiteSpace(this.DeviceName))
            {
                match.Add(AppResources.SystemElements + ": " + DeviceName + " ");
            }

            if (!string.IsNullOrWhiteSpace(this.UpdateDescription))
            {
                match.Add(AppResources.UpdateComment + ": " + this.UpdateDescription + " ");
            }

            // Case name, number and job number collapse into one labeled part joined by commas;
            // e.g. name "Leak" and number "C-7" with no job number give "<Case label>: Leak, C-7".
            var caseMatchParts = new List<string>();
            if (!string.IsNullOrWhiteSpace(this.CaseName))
            {
                caseMatchParts.Add(CaseName);
            }

            if (!string.IsNullOrWhiteSpace(this.CaseNumber))
            {
                caseMatchParts.Add(CaseNumber);
            }

            if (!string.IsNullOrWhiteSpace(this.CaseJobNumber))
            {
                caseMatchParts.Add(CaseJobNumber);
            }

            // With no case field set, no case part is added at all.
            if (caseMatchParts.Any())
            {
                match.Add(AppResources.Case +": " + string.Join(", ", caseMatchParts));
            }

            if (!string.IsNullOrWhiteSpace(this.PmTaskDeviceName))
            {
                match.Add(AppResources.PMTasksSystemElement + ": " + PmTaskDeviceName + " ");
            }

            return string.Join(" ", match);
        }
    }

    public override IEnumerable<string> MatchingIds => new List<string>
    {
        Name,
    };

    public override IEnumerable<string> MatchingFields => new List<string>
    {
        Summary,
        DeviceName,
        UpdateDescription,
        CaseName,
        CaseNumber,
        CaseJobNumber,
        PmTaskDeviceName,
    };

    public WorkTicketSearchListModel(long id, string name) : base(id, name) { }
}

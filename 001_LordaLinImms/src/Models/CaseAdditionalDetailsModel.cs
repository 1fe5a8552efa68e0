/*
 * Holds display values for a case's additional details and derives a visibility flag for each
 * field. Each flag needs a non-blank value. Description, job number and both cost fields also need
 * SRFieldBehaviorUtils.IsVisibleBehavior to allow the matching SRField for FieldBehaviorModel.
 * Reported on and reported by are hidden for system-generated cases instead.
 */
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Models;

public sealed class CaseAdditionalDetailsModel : BaseCaseDetailsModel
{
    public string Number { get; set; }

    public string ContractName { get; set; }

    public string ExternalNumber { get; set; }

    public string CompositeJobNumber { get; set; }

    public string ReportedOn { get; set; }

    public string ReportedBy { get; set; }

    public string EstimatedCost { get; set; }

    public string InitialEstimatedCost { get; set; }

    public string ServiceBudget { get; set; }

    public string Notify { get; set; }

    public int NotifyCount { get; set; }

    public MaintenanceCategoryType? CategoryType { get; set; }

    public bool IsDescriptionVisible => !string.IsNullOrWhiteSpace(Description) 
                                        && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Description);

    public bool IsJobNumberVisible => !string.IsNullOrWhiteSpace(CompositeJobNumber) 
                                      && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.JobNumber);

    /// <summary>
    /// The estimated and initial estimated cost flags both check the same SRField.Estimate
    /// behaviour, so that one setting hides or shows both.
    /// </summary>
    public bool IsEstimatedCostVisible => !string.IsNullOrWhiteSpace(EstimatedCost)
                                          && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Estimate);

    public bool IsInitialEstimatedCostVisible => !string.IsNullOrWhiteSpace(InitialEstimatedCost)
                                                 && SRFieldBehaviorUtils.IsVisibleBehavior(FieldBehaviorModel, SRField.Estimate);

    public bool IsReportedOnVisible => !IsSystemGeneratedCase
                                       && !string.IsNullOrWhiteSpace(ReportedOn);

    public bool IsReportedByVisible => !IsSystemGeneratedCase
                                       && !string.IsNullOrWhiteSpace(ReportedBy);

    /// <summary>
    /// Only the EmergencyManualRotation and LocationalManualDayNight categories count as system
    /// generated; a null CategoryType does not.
    /// </summary>
    private bool IsSystemGeneratedCase => CategoryType is
        MaintenanceCategoryType.EmergencyManualRotation
        or MaintenanceCategoryType.LocationalManualDayNight;
}

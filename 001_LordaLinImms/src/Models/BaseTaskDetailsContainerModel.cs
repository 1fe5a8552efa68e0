/*
 * An init-only bundle that pairs a task details model with its related cases, plus the flags and
 * button caption for the case section.
 */
namespace LordaLin.Imms.Models
{
    public abstract class BaseTaskDetailsContainerModel<TModel> where TModel : BaseTaskDetailsModel
    {
        public TModel Model { get; init; }
        public List<TaskCaseListModel> RelatedCases { get; init; }
        public bool CanCreateCase { get; init; }
        public bool ShowRelatedCases { get; init; }
        public string CreateCaseButtonTitle { get; init; }
    }
}

/*
 * A mutable holder for the kind of related object and one slot each for case, work ticket and task
 * list models.
 */
namespace LordaLin.Imms.Models;

public sealed class ActivityRelatedObjectModel {
	public ActivityRelatedObjectType RelatedObjectType {
		get;
		set;
	}

	public CaseListModel CaseListModel {
		get;
		set;
	}

	public WorkTicketListModel WorkTicketListModel {
		get;
		set;
	}

	public EntityTaskListModel.Model TaskModel {
		get;
		set;
	}
}

/*
 * Builds the read-only list-row fields for a case, either from the @case argument or by copying
 * another CaseModel. Missing number or state becomes the NotSet text, and a missing state color
 * becomes 0. Only derived classes can construct it.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public abstract class AbstractCaseListModel : IEntityListModel {
	public long Id {
		get;
	}

	public string Name {
		get;
	}

	public string NumberString {
		get;
	}

	public string StateName {
		get;
	}

	public int StateArgbColor {
		get;
	}

	public string DueDate {
		get;
		// The protected setter is the only way to assign DueDate after construction; the CaseModel
		// constructor below leaves it unassigned.
		protected set;
	}

	public DueDateType DueDateType {
		get;
	}

	public bool IsPastDue {
		get;
	}

	protected AbstractCaseListModel() {
	}

	protected AbstractCaseListModel(SR @case) {
		Id = @case.Id;
		Name = @case.SummaryTrimmed();
		NumberString = @case.Number ?? AppResources.NotSet;
		StateName = @case.State?.Name ?? AppResources.NotSet;
		StateArgbColor = @case.State?.Color.ToArgbColor() ?? 0;
		// A missing due date becomes NotSet; otherwise it is formatted as two-digit
		// month/day/year, such as 03/07/25.
		DueDate = @case.DueDate?.ToString("MM/dd/yy") ?? AppResources.NotSet;
		DueDateType = @case.GetDueDateType();
		IsPastDue = @case.IsPastDue();
	}

	protected AbstractCaseListModel(CaseModel model) {
		Id = model.Id;
		Name = model.Name;
		NumberString = model.NumberString ?? AppResources.NotSet;
		StateName = model.StateName ?? AppResources.NotSet;
		StateArgbColor = model.StateArgbColor;
		DueDateType = model.DueDateType;
		IsPastDue = model.IsPastDue;
	}
}

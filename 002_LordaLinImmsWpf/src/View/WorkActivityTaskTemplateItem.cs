/*
 * Shows a work activity list item with progress counted in units. After the base progress update,
 * it copies the unit name, counts and percentage from a WorkActivityModel into bindable
 * properties. It then picks which of two percentage displays is visible. Items whose model is any
 * other type keep only the base progress.
 */
using LordaLin.Imms.Models;
using static LordaLin.Imms.Models.WorkActivityListModel;
using LordaLin.Imms.ViewModels;
using System;
using System.Windows;

namespace LordaLin.Imms.Wpf.View {

	public sealed class WorkActivityTaskTemplateItem : WorkActivityStateItem {
		private string unitName = string.Empty;
		private string completedUnits = string.Empty;
		private int completedUnitsProgress = 0;
		private string completedUnitsPercentage = string.Empty;
		private Visibility completedPercentageVisibility = Visibility.Collapsed;
		/// <summary>
		/// Left at the enum default, Visibility.Visible, until SetUnitsVisibility first runs, while
		/// the plain percentage starts Collapsed.
		/// </summary>
		private Visibility completedPercentageWithUnitsVisibility;

		public WorkActivityTaskTemplateItem(BaseFilterStateModel model, WorkActivityListViewModel viewModel, Action<BaseFilterStateModel> onItemClickedAction) : base(model, viewModel, onItemClickedAction) {
		}

		public string UnitName {
			get {
				return unitName;
			}
			set {
				SetProperty(ref unitName, value);
			}
		}

		public string CompletedUnits {
			get {
				return completedUnits;
			}
			set {
				SetProperty(ref completedUnits, value);
			}
		}

		public int CompletedUnitsProgress {
			get {
				return completedUnitsProgress;
			}
			set {
				SetProperty(ref completedUnitsProgress, value);
			}
		}

		public string CompletedUnitsPercentage {
			get {
				return completedUnitsPercentage;
			}
			set {
				SetProperty(ref completedUnitsPercentage, value);
			}
		}

		public Visibility CompletedPercentageVisibility {
			get {
				return completedPercentageVisibility;
			}
			set {
				SetProperty(ref completedPercentageVisibility, value);
			}
		}

		public Visibility CompletedPercentageWithUnitsVisibility {
			get {
				return completedPercentageWithUnitsVisibility;
			}
			set {
				SetProperty(ref completedPercentageWithUnitsVisibility, value);
			}
		}

		protected override void SetItemsProgress() {
			base.SetItemsProgress();
		
			// Models of any other type stop here, so the unit fields keep their empty or earlier
			// values.
			if (Model is not WorkActivityModel workActivityModel) {
				return;
			}

			UnitName = workActivityModel.UnitsName;
			// Formatted as completed over total: 3 completed of 10 gives "3/10".
			CompletedUnits = $"{workActivityModel.CompletedUnitsCount}/{workActivityModel.TotalUnitsCount}";
			// Both counts are cast to int before CalculateProgressValue, which takes the total
			// first and the completed count second.
			CompletedUnitsProgress = CalculateProgressValue(
				(int)workActivityModel.TotalUnitsCount,
				(int)workActivityModel.CompletedUnitsCount
			);
			CompletedUnitsPercentage = workActivityModel.CompletedUnitsPercentage;

			SetUnitsVisibility(!workActivityModel.ShouldHideUnitsProgress);
		}

		/// <summary>
		/// Exactly one of the two displays is visible: true shows the percentage with units, false
		/// shows the plain percentage.
		/// </summary>
		private void SetUnitsVisibility(bool visible) {
			CompletedPercentageVisibility = visible ? Visibility.Collapsed : Visibility.Visible;
			CompletedPercentageWithUnitsVisibility = visible ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}

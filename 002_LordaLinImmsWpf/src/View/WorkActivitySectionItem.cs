/*
 * A section row in the work activity list that exposes the model's name as a bindable Name
 * property.
 */
using LordaLin.Imms.Models;
using System;

namespace LordaLin.Imms.Wpf.View {

	public class WorkActivitySectionItem : WorkActivityListItem {
		private string name = string.Empty;

		public WorkActivitySectionItem(BaseFilterStateModel model, Action<BaseFilterStateModel> onItemClickedAction) : base(model, onItemClickedAction) {
			// The name is read once here, so later changes to model.Name do not reach this item.
			Name = model.Name;
		}

		public string Name {
			get {
				return name;
			}
			set {
				SetProperty(ref name, value);
			}
		}
	}
}

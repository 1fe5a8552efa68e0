/*
 * Base class for local task-update actions whose snapshots carry both server and entity update
 * data. It adds a user location service and builds the case update model used for an automatic
 * workflow transition.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Actions
{
	public abstract class TaskUpdateLocalAction<TSnapshot>(IHasUserSession hasUserSession, IFileManager fileManager, IUserLocationService userLocationService)
		: EntityUpdateLocalAction<TSnapshot>(hasUserSession, fileManager)
		where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
	{
		private readonly IUserLocationService userLocationService =
			userLocationService ?? throw new ArgumentNullException(nameof(userLocationService));

		protected async Task<CaseUpdateModel> GetCaseUpdateModelForAutoTransition(DataContext dc, long caseId, Data.Entities.SRMachineTransition autoTransition, CancellationToken ct)
		{
			// Both lookups throw InvalidOperationException instead of returning null, so a model
			// is built only when the current user and the case both exist.
			var user = await Data.Queries.UserQueries.GetUserAsync(dc, HasUserSession, ct)
				?? throw new InvalidOperationException("user");
			var @case =
				await Data.Queries.CaseQueries.GetCaseWithCustomFieldsAsync(dc, caseId, ct)
				?? throw new InvalidOperationException("case");
			// No time zone or activity data provider is passed, so the model is built from the case
			// and transition alone.
			var updateModel = await CaseUpdateViewModel.GetCaseUpdateModelAsync
				(dc, FileManager, @case, autoTransition, user, HasUserSession, userLocationService, timeZoneOffsetProvider: null, activityActionDataProvider: null, ct: ct);
			// Replaces whatever description the built model carries with the fixed
			// automatic-workflow text.
			updateModel.Description = AppResources.AutomaticWorkflowUpdate;
			return updateModel;
		}
	}
}

/*
 * Works out which data loader type a user should get from their permissions and production-cell
 * assignments, stores it on the user session, and logs the user out when the result conflicts with
 * data already synchronized. SetUserDataLoaderType runs the lookup query through the data action
 * executor, applies a one-time upgrade check guarded by a flag held by the session holder, then
 * compares the result with the type already stored. Every false return leaves the session's loader
 * type unchanged.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities.DataLoader;

public class UserDataLoaderTypeManager : IUserDataLoaderTypeManager
{
    private readonly ILogger logger = Logging.GetLogger<UserDataLoaderTypeManager>();
    private readonly IMessagePresenter messagePresenter;
    private readonly IHasUserSession hasUserSession;
    private readonly IDataActionExecutor dataActionExecutor;

    public UserDataLoaderTypeManager(IMessagePresenter messagePresenter, IHasUserSession hasUserSession, IDataActionExecutor dataActionExecutor)
    {

        this.messagePresenter = messagePresenter ?? throw new ArgumentNullException(nameof(messagePresenter));
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
    }

    public async Task<bool> SetUserDataLoaderType(CancellationToken ct = default)
    {
        // Read once, before the query, so every later check uses the synchronization state from
        // the start of the call.
        bool userHasSynchronized = hasUserSession.UserSession.HasSynchronized;

        if (userHasSynchronized)
        {
            logger.LogInformation("Data Loader Type before synchronization: {DataLoaderType}", hasUserSession.UserSession.DataLoaderType.ToString());
        }

        // The resolver yields null when no user row matches the session's user id; the caller then
        // gets false.
        DataLoaderType? dataLoaderType = await dataActionExecutor.Run(DoResolveUserDataLoaderTypeAsync, ct);

        if (dataLoaderType == null)
        {
            return false;
        }

        // Only do if not run
        if (!hasUserSession.ApplicationHasRunDataLoaderTypeUpgrade())
        {
            // THIS IS THE UPGRADE ERROR CHECK!
            // This case is only a problem if a contract has been loaded
            // already and it is then loaded by assignment, because the
            // case will need to be wiped and refreshed.
            if (dataLoaderType == DataLoaderType.ProductionCell && hasUserSession.UserSession.ContractLoadStorage != null && userHasSynchronized)
            {
                await DoDisplayErrorMessageAndLogoutAsync(ct);
                return false;
            }

            // On the first pass the resolved type is written here, before the comparison below, so
            // that comparison cannot force a logout in the same call. The flag keeps this block
            // from running again.
            hasUserSession.UserSession.DataLoaderType = dataLoaderType.Value;
            hasUserSession.SetApplicationHasRunDataLoaderTypeUpgrade(true);
        }

        // If we are synchronized, we need to check this again: If the loader has changed, that interferes with the data.
        if (dataLoaderType != hasUserSession.UserSession.DataLoaderType && userHasSynchronized)
        {
            // After the upgrade, a changed loader type on a synchronized user ends the session. An
            // unsynchronized user simply takes the new type below.
            await DoDisplayErrorMessageAndLogoutAsync(ct);
            return false;
        }

        logger.LogInformation("Resolved Data Loader Type: {DataLoaderType}", dataLoaderType.ToString());
        hasUserSession.UserSession.DataLoaderType = dataLoaderType.Value;
        return true;
    }

    private async Task DoDisplayErrorMessageAndLogoutAsync(CancellationToken ct)
    {
        // If no message view model comes back, the logout is skipped, but the caller still returns
        // false.
        MessageViewModel? result = await this.messagePresenter.Present(AppResources.UserPermissionsAlteredYouWillBeLoggedOut, ct: ct);

        if (result == null)
        {
            return;
        }

        // Waits for the user to dismiss the message before the session is ended.
        await result.Result;

        AppModel appModel = App.Services.GetRequiredService<AppModel>();
        await appModel.EndUserSessionAsync();
    }

    private async Task<DataLoaderType?> DoResolveUserDataLoaderTypeAsync(DataContext dc, CancellationToken ct)
    {
        User? user = await dc.Set<User>().GetUserPermissions().AsNoTracking().FirstOrDefaultAsync(it => it.SyncId == hasUserSession.UserSession.UserId, ct);

        if (user == null)
        {
            return null;
        }

        bool hasProductionCells = await dc.Set<ProductionCellPerson>().AnyAsync(pcp => pcp.AssigneeId == user.Id, ct);

        // A user with both production work permissions gets ProductionCell only if at least one
        // ProductionCellPerson row names them as assignee. Otherwise they get Contract.
        if (user.MobileProductionAllWork() && user.MobileProductionAssignedWork())
        {
            return hasProductionCells ? DataLoaderType.ProductionCell : DataLoaderType.Contract;
        }

        // Production load type without sustainment gives Contract. Every other combination,
        // including having both load types, falls through to ByAssignment.
        if (user.MobileProductionLoadType() && !user.MobileSustainmentLoadType())
        {
            return DataLoaderType.Contract;
        }

        return DataLoaderType.ByAssignment;
    }
}

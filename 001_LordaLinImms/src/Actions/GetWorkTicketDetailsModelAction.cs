using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

/// <summary>
/// This class represents a data action to aggregate work ticket information for views.
/// </summary>
public class GetWorkTicketDetailsModelAction : IDataAction<WorkTicketDetailsModel>
{
   /// <summary>
   /// Work ticket ID.
   /// </summary>
   private long _workTicketId;

   /// <summary>
   /// Time zone offset provider.
   /// </summary>
   private readonly ITimeZoneOffsetProvider _timeZoneOffsetProvider;

   /// <summary>
   /// Logger.
   /// </summary>
   private readonly ILogger _logger;

   /// <summary>
   /// Type name para structured logging.
   /// </summary>
   private const string TypeName = nameof(GetWorkTicketDetailsModelAction);


   /// <summary>
   /// Initializes a new instance of the <see cref="GetWorkTicketDetailsModelAction"/> class.
   /// </summary>
   public GetWorkTicketDetailsModelAction(long workTicketId, ITimeZoneOffsetProvider timeZoneOffsetProvider)
   {
      _workTicketId = workTicketId;
      _timeZoneOffsetProvider = timeZoneOffsetProvider;
      // The logger is taken from the shared Logging helper rather than injected.
      _logger = Logging.GetLogger<GetWorkTicketDetailsModelAction>();
   }


   /// <summary>
   /// Executes the action to get work-ticket details.
   /// </summary>
   public async Task<WorkTicketDetailsModel> Execute(DataContext dc, CancellationToken ct = default)
   {
      // Validate.
      ArgumentNullException.ThrowIfNull(dc);
      // A request cancelled beforehand stops here, before any logging or database work.
      ct.ThrowIfCancellationRequested();

      // Log execution.
      var startTs = System.Diagnostics.Stopwatch.GetTimestamp();
      _logger.LogInformation("Executing {TypeName} ...", TypeName);

      // Get work-ticket data.
      var workTicket = await WorkTicketQueries.GetWorkTicketAsync(dc, _workTicketId, ct);
      // A ticket without a category still gets a model, with no progress. A ticket without a
      // contract or calendar passes a null time zone ID to the offset provider.
      if (workTicket == null)      // Not found.
      {
         _logger.LogWarning("{TypeName}: Work ticket with ID {WorkTicketId} not found.", TypeName, _workTicketId);
         // The completion line is also logged here, so every run that reaches the query logs its
         // elapsed time, found or not.
         _logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTs));
         // The declared type is non-nullable, but a missing ticket yields null, so callers must
         // check before use.
         return null!;
      }

      // Get result.
      WorkTicketDetailsModel result =
         new WorkTicketDetailsModel(workTicket, _timeZoneOffsetProvider.GetOffsetString(workTicket.Contract?.Calendar?.TimeZoneId))
         {  // Initialize work-ticket details.
            TasksProgress = await ResolveTasksProgress(dc, workTicket, ct) };

      // Log.
      _logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(startTs));
      // TasksProgress is null unless the ticket's category type is Task or PM.
      return result;
   }  // End of Execute.

   /// <summary>
   /// Try to resolve the tasks progress statistics for work tickets of category type `Task` and `PM`.
   /// </summary>
   private static async Task<(int totalTasks, int workTicketTasks)?> ResolveTasksProgress(DbContext dc, WT workTicket, CancellationToken ct)
   {
      // Check whether the work ticket has category type `Task` or `PM`.
      if (workTicket.Category?.Type != MaintenanceCategoryType.Task && workTicket.Category?.Type != MaintenanceCategoryType.Pm)
         return null;      // Work ticket category type different from `Task` and `PM`.

      // Get progress number from the database: This work ticket, tasks.
      // Scope: Tasks on the same WT with specific statuses based on category type.
      var progressQuery = dc.Set<TaskWT>().NonRefOnly()
         .Where(it =>
           !it.Task.SyncStatus.HasFlag(DataSyncStatus.IsReference) &&
            (it.Wt.Category!.Type == MaintenanceCategoryType.Pm ||
            it.Wt.Category!.Type == MaintenanceCategoryType.Task))
         .GroupBy(it => it.WtId)
         .Where(it => it.Key == workTicket.Id)
         .Select(it => new ValueTuple<int, int>(
               it.Count(taskWt =>
                  taskWt.Wt.Category!.Type == MaintenanceCategoryType.Pm
                     ? taskWt.Task is PMTask && taskWt.Task.Status != TaskStatus.Open && taskWt.Task.Status != TaskStatus.InProgress
                     : taskWt.Task is DeviceTask && taskWt.Task.Status == TaskStatus.Completed),
               it.Count(taskWt =>
                  taskWt.Wt.Category!.Type == MaintenanceCategoryType.Pm
                     ? taskWt.Task is PMTask
                     : taskWt.Task is DeviceTask)));

      // With no linked rows this yields the default (0, 0) rather than null, so a Task or PM
      // ticket always gets a progress value. The first item counts finished tasks and the second
      // counts all tasks. For PM, finished means any status other than Open or InProgress. For
      // Task, finished means Completed only.
      var result = await progressQuery.FirstOrDefaultAsync(ct);

      // Done.
      return result;
   }  // End of ResolveTasksProgress.

}  // End of GetWorkTicketDetailsModelAction class.

/*
 * Loads one work ticket by the id given at construction, through GetAdditionalDetails as a
 * no-tracking query with identity resolution, and wraps it in a WorkTicketAdditionalDetailsModel.
 * Start, a missing ticket and elapsed time are logged, and the method returns null when no ticket
 * matches.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Actions
{
  public class GetWorkTicketAdditionalDetailsModelAction : IDataAction<WorkTicketAdditionalDetailsModel>
  {
    #region Properties
    /// <summary>
    /// The ticket id is set only by the constructor; the private setter keeps other classes from
    /// changing it.
    /// </summary>
    private long Id { get; set; }
    #endregion Properties

    #region Construction
    public GetWorkTicketAdditionalDetailsModelAction(long workTicketId)
    {
      this.Id = workTicketId;
      this.logger = Logging.GetLogger<GetWorkTicketAdditionalDetailsModelAction>();
    }
    #endregion Construction

    #region Fields
    private readonly ILogger logger;
    #endregion Fields

    const string TypeName = nameof(GetWorkTicketAdditionalDetailsModelAction);
    public async Task<WorkTicketAdditionalDetailsModel> Execute(DataContext dc, CancellationToken ct = default)
    {
      // guard parameters
      ArgumentNullException.ThrowIfNull(dc, nameof(dc));
      // Cancellation is checked before the stopwatch and start log, so a call that is already
      // cancelled writes no log entry.
      ct.ThrowIfCancellationRequested();

      // start stopwatch
      long totalWatchStartTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
      // log start of action
      this.logger.LogInformation("Executing {TypeName} ...", TypeName);

      // throw if cancelled
      ct.ThrowIfCancellationRequested();

      // get additional work ticket details
      WT? workTicket = await dc
        .Set<WT>()
        .GetAdditionalDetails()
        .AsNoTrackingWithIdentityResolution()
        .FirstOrDefaultAsync(it => it.Id == this.Id, ct);

      // guard against missing work ticket
      if (workTicket == null)
      {
        this.logger.LogWarning("{TypeName}: Work ticket with ID {WorkTicketId} not found.", TypeName, this.Id);
        this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatchStartTimestamp.GetElapsedTime());
        // The declared return type is non-nullable, yet null comes back here, so callers must test
        // the result for null.
        return null!;
      }

      // create model
      var model = new WorkTicketAdditionalDetailsModel(workTicket);
      this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, totalWatchStartTimestamp.GetElapsedTime());
      return model;
    }
  }
}

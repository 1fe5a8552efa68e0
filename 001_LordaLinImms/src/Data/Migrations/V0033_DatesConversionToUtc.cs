/*
 * Converts every listed local date-time column in the application's tables to UTC, as a DbUp
 * script that runs its own SQL and returns none. ProvideScript first checks the device's current
 * offset and daylight saving support, and returns early when no value could shift. Otherwise it
 * opens one transaction on the command's connection, calls UpdateDates once per table with that
 * table's date columns, and commits. UpdateDates overwrites the shared command's text with a
 * single UPDATE for its table, so every statement runs through the same command and transaction.
 */
using System.Data;
using DbUp.Engine;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace LordaLin.Imms.Data.Migrations;

/// <summary>
/// Shifts every stored local date column to UTC in one pass, using the device's time zone rules
/// for the date held in each row.
/// </summary>
public class V0033_DatesConversionToUtc : IScript
{
    private readonly IHasUserSession? hasUserSession;
    /// <summary>
    /// Logs the start and completion messages, each with the type name and, on completion, the
    /// elapsed time.
    /// </summary>
    private readonly ILogger logger = Logging.GetLogger<V0033_DatesConversionToUtc>();
    
    /// <summary>
    /// The session argument defaults to null, so the script can be built without one.
    /// </summary>
    public V0033_DatesConversionToUtc(IHasUserSession? hasUserSession = null)
    {
        this.hasUserSession = hasUserSession;
    }

    /// <summary>
    /// DbUp calls this with a factory for commands on the migration connection and would run the
    /// returned text as SQL. Both paths return an empty string because the conversion is executed
    /// here directly.
    /// </summary>
    public string ProvideScript(Func<IDbCommand> dbCommandFactory)
    {
        // Started before the early-return check, so both completion log lines measure time from
        // the start of the method.
        Stopwatch stopwatch = Stopwatch.StartNew();
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);
        // A device on UTC with no daylight saving needs no change, so the method returns without
        // opening a transaction.
        int offset = GetOffset();
        // Both conditions are needed. A zone at UTC+0 that has summer time reports offset 0 in
        // winter but would still shift its summer rows by an hour, so only a zone with zero offset
        // now and no daylight saving at all is skipped.
        if (offset == 0 && !TimeZoneInfo.Local.SupportsDaylightSavingTime)
        {
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, stopwatch.Elapsed);
            return string.Empty;
        }

        // SQLite's 'utc' modifier converts each local value using the offset in force on that
        // value's own date, so summer and winter rows each shift by their own amount.
        var offsetString = "utc";
        
        // The command is disposed at the end of the block whether the updates succeed or throw.
        using (var dbCommand = dbCommandFactory())
        {
            // One transaction covers every table. If any UPDATE throws, the transaction is
            // disposed uncommitted and the earlier tables' changes roll back with it, instead of
            // leaving some tables converted and others not. The null-forgiving operator assumes
            // the factory hands out commands already bound to a connection.
            using (var dbTransaction = dbCommand.Connection!.BeginTransaction())
            {
                // Every UPDATE executes through this one command, so attaching the transaction
                // here enlists each later statement in it.
                dbCommand.Transaction = dbTransaction;

                // Worked example: this call runs UPDATE Activity SET EndDate=DATETIME(EndDate,
                // 'utc'), StartDate=DATETIME(StartDate, 'utc'); which converts both columns of
                // every row in one statement. Table order does not affect the result, because each
                // statement touches only its own table.
                UpdateDates(dbCommand, offsetString, "Activity", ["EndDate", "StartDate"]);
                UpdateDates(dbCommand, offsetString, "AssemblyTemplate", ["Created"]);
                UpdateDates(dbCommand, offsetString, "Asset", [
                    "Confirmed",
                    "Created",
                    "Expires",
                    "LastModified",
                    "Lease_LeaseEnd",
                    "Lease_LeaseStart",
                    "Manufactured",
                    "Purchase_PurchaseDate",
                    "ServiceEnd",
                    "ServiceStart",
                    "ServiceUpdated",
                    "Updated",
                    "UsefulEnd",
                    "UsefulStart",
                    "UsefulUpdated",
                    "Warranty_WarrantyEnd",
                    "Warranty_WarrantyStart"
                ]);
                UpdateDates(dbCommand, offsetString, "AssetAttributeDatetime", ["Value"]);
                UpdateDates(dbCommand, offsetString, "AssetConditionCode", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "AssetContractHistory", ["End", "Start"]);
                UpdateDates(dbCommand, offsetString, "AssetHistory", [
                    "Confirmed",
                    "Created",
                    "Expires",
                    "Journal_End",
                    "Journal_Start",
                    "LastModified",
                    "Manufactured",
                    "Lease_LeaseEnd",
                    "Lease_LeaseStart",
                    "Purchase_PurchaseDate",
                    "Updated",
                    "Warranty_WarrantyEnd",
                    "Warranty_WarrantyStart"
                ]);
                UpdateDates(dbCommand, offsetString, "AssetHistoryDatetime", ["Value"]);
                UpdateDates(dbCommand, offsetString, "AssetModel", [
                    "Created",
                    "EndOfSales",
                    "EndOfSupport",
                    "LastModified",
                    "Since",
                    "Updated"
                ]);
                UpdateDates(dbCommand, offsetString, "AssetModelAttributeDatetime", ["Value"]);
                UpdateDates(dbCommand, offsetString, "AssetType", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "Budget", ["Created", "EndDate", "StartDate", "Updated"]);
                UpdateDates(dbCommand, offsetString, "BudgetCategory", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "BudgetItem", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "Contract", ["Created", "EndDate", "LastModified", "StartDate", "Updated"]);
                UpdateDates(dbCommand, offsetString, "ContractTemplateLink", ["LastApplied"]);
                UpdateDates(dbCommand, offsetString, "CrashLog", ["InitialCreation", "Updated"]);
                UpdateDates(dbCommand, offsetString, "DeletedSR", ["Deleted"]);

                UpdateDates(dbCommand, offsetString, "DeploymentHistory", ["InstallData_Date", "LastActionDate", "UninstallData_Date"]);
                UpdateDates(dbCommand, offsetString, "Device", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "DeviceAttributeDatetime", ["Value"]);
                UpdateDates(dbCommand, offsetString, "DeviceHistory", ["Created", "Journal_End", "Journal_Start", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "DeviceHistoryDatetime", ["Value"]);
                // SQLite matches column names without regard to case, so the lowercase spelling
                // still finds its column.
                UpdateDates(dbCommand, offsetString, "DeviceIssue", ["TimeOccurred", "timeRestored"]);
                UpdateDates(dbCommand, offsetString, "DeviceLinkType", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "DeviceType", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "DisposalConditionCode", ["Created", "LastModified", "Updated"]);

                UpdateDates(dbCommand, offsetString, "DownloadJob", ["Created", "Updated"]);

                UpdateDates(dbCommand, offsetString, "Drawing", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "DrawingSet", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "EntityCategory", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "EntityStateMachine", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "EntityUpdate", ["Created", "EffectiveTime", "LastModified", "Updated"]);

                UpdateDates(dbCommand, offsetString, "FeedbackJob", ["Created", "Updated"]);

                UpdateDates(dbCommand, offsetString, "FileMetaData", ["LastModified"]);
                UpdateDates(dbCommand, offsetString, "InitialDeviceIssue", ["TimeOccurred", "timeRestored"]);
                UpdateDates(dbCommand, offsetString, "Invoice", ["Created", "LastModified", "Posted", "Updated"]);

                UpdateDates(dbCommand, offsetString, "JobNumber", ["Created", "Updated"]);

                UpdateDates(dbCommand, offsetString, "Location", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "LocationAttributeDatetime", ["Value"]);
                UpdateDates(dbCommand, offsetString, "ManufacturerPartNumber", ["Created", "LastModified", "Since", "Updated"]);
                UpdateDates(dbCommand, offsetString, "Permission", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "Person", [
                    "Created",
                    "LastLogin",
                    "PasswordModified",
                    "PasswordResetCreated",
                    "RulesAccepted",
                    "StatusChanged"
                ]);
                UpdateDates(dbCommand, offsetString, "PersonHistory", ["Created", "RulesAccepted"]);
                UpdateDates(dbCommand, offsetString, "PMPlan", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "PMRule", [
                    "CertificationStartDate",
                    "Created",
                    "LastModified",
                    "NextScheduledDate",
                    "Schedule_EndDate",
                    "Schedule_StartDate",
                    "Updated"
                ]);

                UpdateDates(dbCommand, offsetString, "PreloadJob", ["Created", "Updated"]);


                UpdateDates(dbCommand, offsetString, "ProblemCause", ["Created", "LastModified"]);
                UpdateDates(dbCommand, offsetString, "RequestLog", ["Date"]);
                UpdateDates(dbCommand, offsetString, "Resolution", ["Approved", "Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "Role", ["Created", "LastModified"]);

                UpdateDates(dbCommand, offsetString, "ServerUpdateJob", ["Created", "Updated"]);

                UpdateDates(dbCommand, offsetString, "SmsContractNotificationRule", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "SR", [
                    "AcknowledgeTime_MilestoneDate",
                    "Closed",
                    "Created",
                    "DueDate",
                    "FirstTaskCompleted",
                    "InitialResponseTime_MilestoneDate",
                    "LastModified",
                    "LastStateChange",
                    "LastTaskCompleted",
                    "Metric5Time_MilestoneDate",
                    "Metric6Time_MilestoneDate",
                    "Metric7Time_MilestoneDate",
                    "Metric8Time_MilestoneDate",
                    "OccurrenceDate",
                    "OnSiteTime_MilestoneDate",
                    "PlannedStart",
                    "ReportedOn",
                    "ResolutionTime_MilestoneDate",
                    "Updated"
                ]);
                UpdateDates(dbCommand, offsetString, "SRAttributeDatetime", ["Value"]);
                UpdateDates(dbCommand, offsetString, "SRLinkType", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "SRRule", ["Created", "LastExecuted", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "StateUpdateRecord", ["EffectiveEnd", "ExpectedRelease"]);
                UpdateDates(dbCommand, offsetString, "SupplyConditionCode", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "Symptom", ["Approved", "Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "Task", [
                    "CertificationDate",
                    "Completed",
                    "Created",
                    "DueDate",
                    "FormSavedDate",
                    "LastModified",
                    "Updated"
                ]);
                UpdateDates(dbCommand, offsetString, "TaskSetTemplate", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "TaskStatusReason", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "TaskTemplate", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "TaskTemplateType", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "UnavailableScheduleBlock", ["Created", "EndDateTime", "StartDateTime", "Updated"]);
                UpdateDates(dbCommand, offsetString, "WorkForm", ["Created", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "WorkFormImage", ["Created", "LastModified"]);
                UpdateDates(dbCommand, offsetString, "WorkFormData", ["Created", "DateCompleted", "LastModified", "Updated"]);
                UpdateDates(dbCommand, offsetString, "WorkFormRevision", ["Updated"]);
                UpdateDates(dbCommand, offsetString, "WorkFormValueDatetime", ["Value"]);
                UpdateDates(dbCommand, offsetString, "WorkProgressReport", ["Created", "Updated"]);
                UpdateDates(dbCommand, offsetString, "WT", ["Closed", "Created", "Due", "EstimatedEndDate", "LastModified", "OnScene", "Scheduled", "Updated", "Warn"]);

                // Reached only after every table's UPDATE has run without throwing, so the success
                // message that follows describes committed work.
                dbTransaction.Commit();
                
                logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", GetType().Name, stopwatch.Elapsed);
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Returns the negated local offset in minutes at the moment of the call. At UTC+02:00,
    /// Offset.TotalMinutes is 120, giving -120; at UTC-05:00 it gives 300. ProvideScript only tests
    /// the result for zero, because the SQL relies on the 'utc' modifier rather than a fixed minute
    /// count.
    /// </summary>
    private static int GetOffset() => -(int)DateTimeOffset.Now.Offset.TotalMinutes;

    /// <summary>
    /// Runs one UPDATE over all rows of the given table. The table and column names are written
    /// into the SQL text as they stand, so each name in properties must be a real column of entity.
    /// All names come from the literal lists in ProvideScript.
    /// </summary>
    private void UpdateDates(IDbCommand dbCommand, string offsetString, string entity, IEnumerable<string> properties)
    {
        // Each column becomes col=DATETIME(col, 'utc'). SQLite's DATETIME returns NULL for a NULL
        // input, so empty columns stay NULL, and converted values are stored as text in the form
        // YYYY-MM-DD HH:MM:SS.
        dbCommand.CommandText = $"UPDATE {entity} SET {string.Join(", ", properties.Select(it => $"{it}=DATETIME({it}, '{offsetString}')"))};";
        // Only completion matters, not the affected row count. An exception here propagates out of
        // ProvideScript before Commit is reached.
        dbCommand.ExecuteNonQuery();
    }
}

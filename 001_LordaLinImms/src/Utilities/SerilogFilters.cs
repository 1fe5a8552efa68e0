using Serilog.Events;

namespace LordaLin.Imms.Utilities;

/// <summary>
///    Serilog filter predicates to keep noisy framework warnings out of logs.
/// </summary>
public static class SerilogFilters {
   private const string PocoWarnings = "is a POCO type";

   /// <summary>
   /// Despite the name, this returns true for events to exclude, so it fits Serilog's
   /// Filter.ByExcluding; matching is on the template text, case-sensitive.
   /// </summary>
   public static bool ExcludePocoWarnings(LogEvent logEvent) => logEvent.MessageTemplate.Text.Contains(PocoWarnings);
}

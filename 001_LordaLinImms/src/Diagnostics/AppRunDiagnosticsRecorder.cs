/*
 * Static entry points for code that holds no injected instance. Each call resolves
 * IAppRunDiagnostics from App.Services at that moment and forwards to it. If no implementation is
 * registered, the call does nothing. Any exception thrown while resolving or recording is passed
 * to ExceptionHandler.OnIgnoredException instead of reaching the caller, which makes these calls
 * usable from lifecycle and crash handlers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace LordaLin.Imms.Diagnostics
{
	public static class AppRunDiagnosticsRecorder
	{
		public static void RecordActivity(string eventType, string name, IEnumerable<KeyValuePair<string, string>> properties = null, AppRunActivityPersistence persistence = AppRunActivityPersistence.Immediate)
		{
			TryRecord(it => it.RecordActivity(eventType, name, properties, persistence));
		}

		public static void MarkInactive() => TryRecord(it => it.MarkInactive());

		public static void MarkBackgrounded() => TryRecord(it => it.MarkBackgrounded());

		public static void MarkForegrounded() => TryRecord(it => it.MarkForegrounded());

		public static void MarkActivated() => TryRecord(it => it.MarkActivated());

		public static void MarkTerminating() => TryRecord(it => it.MarkTerminating());

		public static void MarkMemoryWarning() => TryRecord(it => it.MarkMemoryWarning());

		public static void MarkManagedCrash(Exception exception) => TryRecord(it => it.MarkManagedCrash(exception));

		private static void TryRecord(Action<IAppRunDiagnostics> record)
		{
			try
			{
				var diagnostics = App.Services.GetService<IAppRunDiagnostics>();
				if (diagnostics is not null)
					record(diagnostics);
			}
			catch (Exception ex)
			{
				ExceptionHandler.OnIgnoredException(ex);
			}
		}
	}
}

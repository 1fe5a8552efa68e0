/*
 * Stored record of one app run: its id, start and last-update times, current state, latest
 * activity, a capped list of recent activities, a memory snapshot and managed-crash details.
 */
using System;
using System.Collections.Generic;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Diagnostics
{
	public sealed class AppRunDiagnosticState
	{
		public string RunId { get; set; }

		public DateTimeOffset StartedUtc { get; set; }

		public DateTimeOffset UpdatedUtc { get; set; }

		public AppRunState State { get; set; }

		public AppRunActivity LastActivity { get; set; }

		public List<AppRunActivity> RecentActivities { get; set; } = [];

		public DiagnosticMemorySnapshot Memory { get; set; }

		public string ManagedCrashExceptionType { get; set; }

		public string ManagedCrashMessage { get; set; }
	}
}

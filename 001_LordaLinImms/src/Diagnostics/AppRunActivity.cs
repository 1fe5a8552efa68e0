/*
 * One recorded event in an app run: its type, name, UTC time, string properties and the memory
 * snapshot taken when it was recorded.
 */
using System;
using System.Collections.Generic;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Diagnostics
{
	public sealed class AppRunActivity
	{
		public string EventType { get; set; }

		public string Name { get; set; }

		public DateTimeOffset TimestampUtc { get; set; }

		public Dictionary<string, string> Properties { get; set; } = [];

		public DiagnosticMemorySnapshot Memory { get; set; }
	}
}

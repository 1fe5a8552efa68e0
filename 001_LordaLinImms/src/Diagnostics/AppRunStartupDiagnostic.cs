/*
 * Result of StartRun: how the previous run ended, its stored state (null when none was read) and
 * the new run's state.
 */
namespace LordaLin.Imms.Diagnostics
{
	public sealed class AppRunStartupDiagnostic
	{
		public AppRunStartupDiagnostic()
		{
		}

		public AppRunStartupDiagnostic(AppRunExitClassification classification, AppRunDiagnosticState previousRun, AppRunDiagnosticState currentRun)
		{
			Classification = classification;
			PreviousRun = previousRun;
			CurrentRun = currentRun;
		}

		public AppRunExitClassification Classification { get; set; }

		public AppRunDiagnosticState PreviousRun { get; set; }

		public AppRunDiagnosticState CurrentRun { get; set; }
	}
}

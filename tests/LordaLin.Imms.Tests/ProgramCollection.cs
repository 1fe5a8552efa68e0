namespace LordaLin.Imms.Tests;

/// <summary>The tests that run on the one started program (<see cref="StartedProgram"/>), one at a time.</summary>
[CollectionDefinition("Program")]
public class ProgramCollection;

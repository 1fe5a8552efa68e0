namespace LordaLin.Imms.Data.Queries;

/// <summary>
/// Identity fields read alongside ordinary case status changes before the service layer decides whether
/// open estimates need refresh.
/// </summary>
public sealed record CaseRefreshContext(long Id, long? SyncId, string Number);

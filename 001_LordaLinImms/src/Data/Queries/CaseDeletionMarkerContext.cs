namespace LordaLin.Imms.Data.Queries;

/// <summary>
/// Identity and contract fields needed to create the delete-tombstone trigger for an unsynced estimate.
/// </summary>
public sealed record CaseDeletionMarkerContext(string Number, long? ContractId);

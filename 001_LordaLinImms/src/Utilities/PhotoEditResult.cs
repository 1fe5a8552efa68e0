namespace LordaLin.Imms.Utilities;

/// <summary>Carries the result of a photo save operation.</summary>
public sealed record PhotoEditResult(byte[] Digest, bool ExistedBeforeSave);

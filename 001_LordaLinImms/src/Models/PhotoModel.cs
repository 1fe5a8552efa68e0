/*
 * Init-only record describing a photo by digest, name and content type, with a flag marking
 * signatures.
 */
namespace LordaLin.Imms.Models;

public sealed record PhotoModel {
    public byte[] Digest { get; init; }

    public string Name { get; init; }

    public string ContentType { get; init; }

    public bool IsSignature { get; init; }
}

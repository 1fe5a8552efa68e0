/*
 * An asset operation that adds no members to AssetOperation.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetInstallation
    : AssetOperation
{
}

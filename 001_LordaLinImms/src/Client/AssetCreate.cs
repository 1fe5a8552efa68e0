/*
 * Asset creation uses exactly the same payload shape as AssetEdit.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetCreate
    : AssetEdit
{
}

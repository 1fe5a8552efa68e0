/*
 * Names an asset edit by the edited entity's name and ID; both print empty when the action or
 * entity is missing.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models.Extensions;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed class EditAssetSnapshot : AssetEditSnapshot<AssetEdit>
{
    public override string Description => $"Edit Asset: {Action?.Entity?.Name} with ID: {Action?.Entity?.Id}";
}

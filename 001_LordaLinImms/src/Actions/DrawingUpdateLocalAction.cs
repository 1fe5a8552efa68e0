/*
 * Gives local drawing update actions a shared loader for the drawing whose Id equals EntityId,
 * with its Location included. FirstAsync throws when no such drawing exists, and subclasses may
 * override the query.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public abstract class DrawingUpdateLocalAction<TSnapshot> : EntityUpdateLocalAction<TSnapshot>
    where TSnapshot : DrawingUpdateSnapshot
{
    protected DrawingUpdateLocalAction(IHasUserSession hasUserSession, IFileManager fileManager) : base(hasUserSession, fileManager)
    {
    }

    protected virtual Task<Drawing> LoadDrawingAsync(DataContext dc, CancellationToken ct)
    {
        return dc.Set<Drawing>()
            .Include(it => it.Location)
            .FirstAsync(it => it.Id == EntityId, ct);
    }
}

/*
 * Common snapshot base for drawing updates, whose payload is a DrawingCreateEdit_IDTO.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Actions;

public abstract class DrawingUpdateSnapshot : EntityUpdateSnapshot<DrawingCreateEdit_IDTO>
{
}

/*
 * Exception for an update that must be rolled back, carrying only a message.
 */
using System;

namespace LordaLin.Imms.Actions.Queue;

sealed class ServerUpdateRollbackRequiredException : InvalidOperationException
{
    public ServerUpdateRollbackRequiredException(string message) : base(message) { }
}

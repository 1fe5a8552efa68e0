/*
 * OperationCanceledException subtype that AsyncNetworkActionExecutor throws on HTTP 401, so
 * callers can tell authentication failures apart from other cancellations.
 */
using System;

#nullable disable
namespace LordaLin.Imms.Data
{
    public class UnauthorizedOperationCanceledException : OperationCanceledException
    {
        public UnauthorizedOperationCanceledException()
        {
        }

        public UnauthorizedOperationCanceledException(string message) : base(message)
        {
        }

        public UnauthorizedOperationCanceledException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

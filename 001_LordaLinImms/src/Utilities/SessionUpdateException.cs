/*
 * Declares an exception type with the three usual constructors: none, a message, or a message with
 * an inner exception.
 */
using System;

namespace LordaLin.Imms.Utilities;

public class SessionUpdateException : Exception
{
    public SessionUpdateException()
    {
    }

    public SessionUpdateException(string message) : base(message)
    {
    }

    public SessionUpdateException(string message, Exception inner) : base(message, inner)
    {
    }
}

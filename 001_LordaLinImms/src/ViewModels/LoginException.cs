/*
 * Custom Exception subtype whose three constructors pass message and inner exception straight to
 * the base.
 */
using System;

namespace LordaLin.Imms.ViewModels;

public class LoginException : Exception
{
    public LoginException() { }

    public LoginException(string message)
        : base(message) { }

    public LoginException(string message, Exception inner)
        : base(message, inner) { }
}

using System;

namespace LordaLin.Imms.Data;

/// <summary>
/// Represents errors that occur due to unrecoverable database corruption.
/// </summary>
public class DatabaseCorruptionException : Exception
{
     /// <summary>
     /// Initializes a new instance of the <see cref="DatabaseCorruptionException"/> class with a specified message.
     /// </summary>
     /// <param name="message">The message that describes the error.</param>
     public DatabaseCorruptionException(string message) : base(message) { }

     /// <summary>
     /// Initializes a new instance of the <see cref="DatabaseCorruptionException"/> class with a specified message and inner exception.
     /// </summary>
     /// <param name="message">The message that describes the error.</param>
     /// <param name="innerException">The exception that caused the current exception.</param>
     public DatabaseCorruptionException(string message, Exception innerException) 
         : base(message, innerException) { }
}

/*
 * Exception type for failures while preloading files, with the three standard exception
 * constructors.
 */
namespace LordaLin.Imms.Models;

public class FilesPreloadException : Exception
{
    public FilesPreloadException()
    {
    }

    public FilesPreloadException(string message) : base(message)
    {
    }

    public FilesPreloadException(string message, Exception inner) : base(message, inner)
    {
    }
}
